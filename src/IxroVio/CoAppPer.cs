/*
 * Serves the PER module's pages. Exec routes the request's prm to the welcome home page, to a
 * search list of fascicoli or erogazioni, or to a patient's event history, and reports any other
 * value as not implemented. Each handler reads its parameters from the shared CoWebContext and
 * fills gaps from the session. It then builds HTML from the database, or through the CoAppFas and
 * CoAppErz search helpers, and passes the result back with cxt.Write together with the page title
 * and the template that renders it. A true return means a page was prepared, and false means cxt
 * holds an error.
 */
using System;
using System.Data;

namespace IxroVio {
//##############################################################################
//==============================================================================
public class CoAppPer {
//==============================================================================

  public CoAppPer() {}

   //===========================================================================
   public static bool Exec(IDbConnection conn, CoWebContext cxt) {
   //===========================================================================

      switch( cxt.prm ) {
         case "":	 return CoAppWelcome.exec_home(conn,cxt);
         case "search":   return exec_search(conn,cxt);
         case "history":  return exec_history(conn,cxt);
      }

      // The unhandled operation is described through CoDb.Id2Ds on the op table, followed by its
      // raw id in brackets.
      cxt.errormsg = "L'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)
                     +" ["+cxt.oid+"] non e' implementata nel modulo PER di questo sistema !";
      return(false);
   }

   //===========================================================================
   private static bool exec_search(IDbConnection conn, CoWebContext cxt) {
   //===========================================================================

   int      id_unt, id_ris, id_ana, id_ctr, id_att, criterio;
   string   type, dt_inizio, dt_fine;

   id_unt    = cxt.ReadNumber("id_unt");
   id_ris    = cxt.ReadNumber("id_ris");
   id_ana    = cxt.ReadNumber("id_ana");
   id_ctr    = cxt.ReadNumber("id_ctr");
   id_att    = cxt.ReadNumber("id_att");
   criterio  = cxt.ReadNumber("criterio");
   type      = cxt.Read("type");
   dt_inizio = cxt.Read("dt_inizio");
   dt_fine   = cxt.Read("dt_fine");

   // With no patient and no unit, the search falls back to the session's unit. A patient alone
   // keeps id_unt at zero, so the unit does not narrow that search. The resource falls back to the
   // session whenever it is zero.
   if((id_ana==0) && (id_unt==0)) id_unt=cxt.session.id_unt;
   if(id_ris==0) id_ris=cxt.session.id_ris;

   String des,html;
   if(type=="fas") {
      // criterio is passed one lower together with the comma-separated labels, while the search
      // helper receives it unchanged.
      des="Fascicoli "+CoApp.utChoose("aperti,vuoti,chiusi,lavorati",criterio-1,",");
      html=CoAppFas.appFasSearch(conn,cxt,id_unt,id_ana,criterio,dt_inizio,dt_fine);
   }
   else if(type=="erz") {
      des="Erogazioni "+CoApp.utChoose("in corso,da refertare,chiuse",criterio-1,",");
      html=CoAppErz.appErzSearch(conn,cxt,id_unt,id_ris,id_ana,id_ctr,id_att,criterio,dt_inizio,dt_fine);
   }
   else des=html=string.Empty;

   // An unknown type reaches this point with an empty title and an empty list, and still returns
   // true with the search template.
   cxt.Write("des",des);
   cxt.Write("res_list",html);
   cxt.Write("page","Elenchi");
   cxt.Write("template","svc\\search.aspx");
   return(true);
   }


   //===========================================================================
   private static bool exec_history(IDbConnection conn, CoWebContext cxt) {
   //===========================================================================

   string            cmd,html,evento;
   int               i,id_ana,id_unt;
   DateTime          dt,date_tmp;
   IDbCommand        dbCmd;
   IDataReader       reader;

   id_ana=cxt.ReadNumber("id_ana");
   id_unt=cxt.session.id_unt;
   if(id_ana==0) {cxt.ErrorDefault("Anagrafica non specificata!");return(false);}

   cmd="SELECT h.dt_history, r.verbo";
   cmd+=" FROM tr_history h, tr_regstato r WHERE h.id_regstato=r.id_regstato";
   cmd+=" and h.id_ana="+id_ana+" and h.id_unt="+id_unt+" ORDER BY 1 DESC";
   dbCmd=conn.CreateCommand();
   dbCmd.CommandText=cmd;
   reader=dbCmd.ExecuteReader();
      
   html="<tr class='reverse'><td>#</td><td>Data</td><td>Ora</td><td>Evento</td></tr>\n";
   date_tmp=System.DateTime.Now;
   // Rows arrive newest first, and at most 250 are rendered even if more exist. i numbers the rows
   // from 1 and alternates the p and d row classes.
   for(i=0; reader.Read() && i<250; i++) {
      dt=reader.GetDateTime(0);
      // A row on the same day as date_tmp shows // instead of the date, so consecutive events of
      // one day print the date only once. date_tmp starts at the current moment and afterwards
      // holds the previous row's day.
      evento=(dt.Date==date_tmp)?"//":dt.ToString("dddd dd/MM/yyyy");
      cmd=reader.GetString(1);
      html+="<tr class='"+(i%2==0?"p":"d")+"'>\n";
      html+="<td>"+(i+1)+"</td>\n";
      html+="<td align='center'>"+evento+"</td>\n";
      html+="<td>"+dt.ToString("HH:mm:ss")+"</td>\n";
      html+="<td>"+cmd+"</td>\n</tr>\n";
      date_tmp=dt.Date;
   }
   reader.Close();

   cxt.Write("nominativo",CoDb.Id2Ds(conn,"ana",id_ana,cxt.dbType));
   cxt.Write("history_table",html);
   cxt.Write("page","Contatti");
   cxt.Write("template","svc\\history.aspx");
   return(true);
   }

} //class CoAppPer

}
