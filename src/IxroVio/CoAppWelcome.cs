/*
 * Drives the welcome area: the home page listing the applications, units and resources the user
 * may choose, the switch into another application, logout, and the work-options form with its
 * save. Exec maps prm to these handlers and reports unknown values as not implemented. State flows
 * through cxt.session. wosave changes id_att, id_ctr, id_ris or id_unt after checking the user's
 * links, then re-renders either the options form or the home page, and both build their option
 * lists from those same session values. exec_start re-enters CoApp.Exec with the chosen
 * application, so that application's home page is served in the same request.
 */
using System;
using System.Data;

namespace IxroVio {
public class CoAppWelcome {
  public CoAppWelcome() {
  }
  
  public static bool Exec(IDbConnection conn, CoWebContext cxt) {
    switch (cxt.prm) {
      case "": return exec_home(conn, cxt);
      case "start": return exec_start(conn, cxt);
      case "logout": return exec_logout(conn, cxt);
      case "woedit": return exec_woedit(conn, cxt);
      case "wosave": return exec_wosave(conn, cxt);
    }
    cxt.errormsg = "L'operazione " + CoDb.Id2Ds(conn, "op", cxt.oid, cxt.dbType)
      + " [" + cxt.oid + "] non e' implementata nel modulo WELCOME di questo sistema !";
    return false;
  }

  /// <summary>
  /// Called from Exec and from CoAppPer for an empty prm. The application list joins ts_app with
  /// the user's ts_auth rows, so only applications the user is authorised for are offered, and the
  /// one matching the session's id_app is preselected.
  /// </summary>
  public static bool exec_home(IDbConnection conn, CoWebContext cxt) {
    string sql = "SELECT DISTINCT ts_app.id_app, ts_app.approot, ts_app.ds_app";
    sql+=" FROM ts_app, ts_auth";
    sql+=" WHERE ts_app.id_app=ts_auth.id_app AND ts_auth.id_ute="+ cxt.uid;
    sql+=" ORDER BY 1";

    IDbCommand cmd = conn.CreateCommand();
    cmd.CommandText = sql;
    IDataReader info;
    info = cmd.ExecuteReader();
    string option_list = string.Empty;
    
    // At most 100 applications are listed. Each option value packs the id and approot as id:root,
    // which is how exec_start later receives them as start_id and start_root.
    for (int i=0;(info.Read() && i<100);i++) {
	option_list+="<option value='"+info.GetInt32(0)+":"+info.GetString(1)+"'";
	if (info.GetInt32(0)==cxt.session.id_app) option_list+=" selected";
	option_list+=">"+info.GetString(2)+"</option>";
    }//for
    info.Close();
    cxt.Write("app_option_list", option_list);

    // Units come from the user's ts_uteunt links within the context's domain. Resources must be
    // linked both to the user and to the session's current unit, so this list changes whenever
    // wosave changes id_unt.
    sql="SELECT distinct u.id_unt, u.ds_unt FROM ts_unt u, ts_uteunt uu";
    sql+= " WHERE uu.id_ute=" + cxt.uid + " and uu.id_unt=u.id_unt and u.id_dom=" + cxt.dom;
    option_list = CoDb.MakeOptionList(conn, sql, cxt.session.id_unt, true);
    cxt.Write("unt_option_list", option_list);
    
    sql="SELECT distinct r.id_ris, r.ds_ris FROM ts_ris r, ts_uteris uteris, ts_untris untris";
    sql+= " WHERE uteris.id_ute=" + cxt.uid + " and untris.id_unt=" + cxt.session.id_unt;
    sql+= " and uteris.id_ris=r.id_ris and untris.id_ris=r.id_ris";
    sql+= " and uteris.id_ris=untris.id_ris";
    option_list = CoDb.MakeOptionList(conn, sql, cxt.session.id_ris, true);
    cxt.Write("ris_option_list", option_list);

    cxt.Write("page", "Home IxroVio");
    cxt.Write("template", "welcome.aspx");

    // Single quotes in the session tag are doubled so the tag stays one SQL string literal, and a
    // null sid becomes an empty tag.
    DateTime SesDate = CoDb.GetADate(conn,
      "SELECT dt_start FROM ts_ses WHERE tg_ses='" + (cxt.sid ?? string.Empty).Replace("'", "''") + "'");
    cxt.Write("siddate", SesDate.ToString());

    // The name and version shown come from the assembly that is running this code.
    System.Reflection.Assembly assmbl = System.Reflection.Assembly.GetExecutingAssembly();
    System.Reflection.AssemblyName assmblname = assmbl.GetName();

    cxt.Write("assembly_name", assmblname.Name);
    cxt.Write("assembly_version", assmblname.Version.ToString());

    return true;
  }//exec_home
  
  private static bool exec_start(IDbConnection conn, CoWebContext cxt) {
    int id = cxt.ReadNumber("start_id");
    string root = cxt.Read("start_root");
    // A zero or negative id, or an empty root, stops the start before anything in the session
    // changes.
    if (id<=0 || root.Length==0) {
      cxt.ErrorDefault("Errore: Mancano i parametri obbligatori"
        + " per lanciare la nuova applicazione!");
      return false;
    }
    // The session is updated only after SyncCxtApp succeeds; if it fails, false is returned as it
    // stands.
    if (!CoDb.SyncCxtApp(conn, cxt, id)) return false;
    
    cxt.session.id_app=id;
    cxt.tag=root;
    // Clearing prm makes the re-entry into CoApp.Exec land on the new application's home page,
    // with tag carrying its root.
    cxt.prm="";

    return CoApp.Exec(conn, cxt);
  }
  
  private static bool exec_logout(IDbConnection conn, CoWebContext cxt) {
    CoDb.SessionClose( conn,  cxt);
    // The sid is cleared after SessionClose, so nothing produced later in this request carries the
    // closed session.
    cxt.sid = string.Empty;
    cxt.Write("page", "Termine della Sessione di lavoro");
    cxt.Write("template", "logout.aspx");
    return true;
  }
  
  private static bool exec_woedit(IDbConnection conn, CoWebContext cxt) {
    string sql="SELECT distinct u.id_unt, u.ds_unt FROM ts_unt u, ts_uteunt uu";
    sql+= " WHERE uu.id_ute=" + cxt.uid + " and uu.id_unt=u.id_unt and u.id_dom=" + cxt.dom;
    string option_list = CoDb.MakeOptionList(conn, sql, cxt.session.id_unt, true);
    cxt.Write("unt_option_list", option_list);
    
    sql="SELECT distinct r.id_ris, r.ds_ris FROM ts_ris r, ts_uteris uteris, ts_untris untris";
    sql+= " WHERE uteris.id_ute=" + cxt.uid + " and untris.id_unt=" + cxt.session.id_unt;
    sql+= " and uteris.id_ris=r.id_ris and untris.id_ris=r.id_ris";
    sql+= " and uteris.id_ris=untris.id_ris";
    option_list = CoDb.MakeOptionList(conn, sql, cxt.session.id_ris, true);
    cxt.Write("ris_option_list", option_list);

   // Each contract option shows ds_ctr followed by tg_tpctr in parentheses, concatenated in the
   // syntax of cxt.dbType. Unlike the unit and resource lists, this list is built with false as
   // the last argument.
   sql="SELECT id_ctr," + CoDb.opConcat(cxt.dbType, "ds_ctr:' (':tg_tpctr:')'") + " FROM tp_ctr";
    option_list = CoDb.MakeOptionList(conn, sql, cxt.session.id_ctr, false);
    cxt.Write("ctr_option_list", option_list);

    cxt.Write("page", "Impostazioni di Lavoro");
    cxt.Write("template", "main\\workoptions.aspx");
    return true;
  }
  
  private static bool exec_wosave(IDbConnection conn, CoWebContext cxt) {
    int tmp_id; int id_ris; int id_pro;
    IDbCommand cmd; IDataReader info;
    string sql;

    //Prima di tutto aggiorna sessione e lavoro
    string option_value = string.Empty;
    // what picks the single setting to change and from picks the page to return to. Both are
    // checked, what first.
    string swhat=cxt.Read("what");
    string sfrom=cxt.Read("from");
 switch (swhat) {
 case "att":
   tmp_id=cxt.ReadNumber("id_att");
   // An activity id of zero or less leaves the session unchanged. A contract id, by contrast, is
   // stored whatever its value, zero included.
   if (tmp_id>0) cxt.session.id_att=tmp_id;
   break;

 case "ctr":
   tmp_id=cxt.ReadNumber("id_ctr");
   cxt.session.id_ctr=tmp_id;
   break;

 case "ris":
   id_ris=cxt.ReadNumber("id_ris");
   // The resource is accepted only if it is linked both to the current unit and to the user. Its
   // ts_uteris profile is read as id_pro, with NULL read as 0.
   sql="SELECT b.id_pro FROM ts_untris a, ts_uteris b";
   sql+=" WHERE a.id_unt="+cxt.session.id_unt;
   sql+=" and a.id_ris=b.id_ris and b.id_ute=" + cxt.uid;
   sql+=" and b.id_ris="+id_ris;
   cmd = conn.CreateCommand();
   cmd.CommandText = sql;
   info = cmd.ExecuteReader();
   if (info.Read()) {
     cxt.session.id_ris=id_ris;
     id_pro=info.IsDBNull(0)?0:info.GetInt32(0);
     info.Close();
     // A session id_pro lower than the resource's id_pro is only logged as a notice, and the
     // switch still goes ahead.
     if (cxt.session.id_pro<id_pro) 
       CoDb.WriteLog(conn, cxt,"BETA) id_pro #"+cxt.session.id_pro
	+ " non consistente con "+id_pro+" in nuova risorsa "+id_ris,CoDb.MSG_TYPE.NOTIFY);
   }
   else {
     info.Close();
     cxt.ErrorDefault("Risorsa specificata non valida");
     return false;
   }
   if (id_ris>0) cxt.session.id_ris=id_ris;
   break;

 case "unt":
   //Controllo id utente per unità
   int id_unt=cxt.ReadNumber("id_unt");
   // The user must have a ts_uteunt row for the new unit; otherwise the request fails and the
   // session stays unchanged.
   sql="SELECT id_pro FROM ts_uteunt WHERE id_ute=" + cxt.uid + " and id_unt=" + id_unt;
   cmd = conn.CreateCommand();
   cmd.CommandText = sql;
   info = cmd.ExecuteReader();
   if (!info.Read()) {
     info.Close();
     cxt.ErrorDefault("Unità specificata non valida");
     return false;
   }
   info.Close();

   //Controllo id risorsa per unità
   sql="SELECT r.id_pro FROM ts_untris ur, ts_uteris r";
   sql+=" WHERE ur.id_unt="+id_unt;
   sql+=" and r.id_ute="+cxt.uid;
   sql+=" and ur.id_ris=r.id_ris and r.id_ris="+cxt.session.id_ris;
   cmd = conn.CreateCommand();
   cmd.CommandText = sql;
   info = cmd.ExecuteReader();
   bool found;
   found=info.Read();
   info.Close();
   // If the current resource is also linked to the new unit and to the user, it is kept. Otherwise
   // the first row returned among the user's resources in that unit is taken, and having none at
   // all is an error.
   if (!found) {
     sql="SELECT r.id_ris, r.id_pro FROM ts_untris ur, ts_uteris r";
     sql+=" WHERE ur.id_unt="+id_unt;
     sql+=" and r.id_ute="+cxt.uid;
     sql+=" and ur.id_ris=r.id_ris";
     cmd = conn.CreateCommand();
     cmd.CommandText = sql;
     info = cmd.ExecuteReader();
     if (!info.Read()) {
       info.Close();
       cxt.ErrorDefault("Non esistono risorse abilitate per l'utente in questa unità!");
       return false;
     }
     id_ris=info.IsDBNull(0)?0:info.GetInt32(0);
     id_pro=info.IsDBNull(1)?0:info.GetInt32(1);
     info.Close();
     if (cxt.session.id_pro<id_pro) 
       CoDb.WriteLog(conn, cxt,"BETA) id_pro #"+cxt.session.id_pro
	+ " non consistente con "+id_pro+" in nuova unità "+id_unt+" per risorsa "+id_ris,CoDb.MSG_TYPE.NOTIFY);
   }
   else id_ris=cxt.session.id_ris;

   // Only positive ids reach the session, the unit first and then the resource.
   if (id_unt>0) cxt.session.id_unt=id_unt;
   if (id_ris>0) cxt.session.id_ris=id_ris;
   break;

 default:
   cxt.ErrorDefault("Parametro WHAT non valido!");
   return false;
 }//switch
    
    // The session has already been changed at this point, so an invalid from reports an error
    // without undoing that change.
    if (sfrom=="woedit") return exec_woedit(conn, cxt);
    else if (sfrom=="welcome") return exec_home(conn, cxt);
    else {
      cxt.ErrorDefault("Parametro FROM non valido!");
      return false;
    }
  }
}//CoAppWelcome


}//namespace
