/*
 * Dispatches requests for the service module by the context's prm value to handlers that read and
 * update the per-unit workload table tr_carico and the event table tr_history. Each handler passes
 * an XML or HTML fragment, a page title and a template path to the context. exec_list builds the
 * service view: the current person and the people in the unit's workload, each with the verbs the
 * user may apply, built through mkAna and mkVerbs. exec_status applies one verb, moves the person
 * between states, logs the event and then renders the list again. exec_search delegates to
 * fascicle or delivery search helpers, and exec_history renders one person's event table. The
 * session's id_unt scopes every query, and exec_status stores id_ana in the session so that later
 * lists default to that person.
 */
namespace IxroVio {
using System;
using System.Data;
using System.Web;
public class CoAppSvc {

    /** metodo principale del modulo Svc.*/
    public static bool Exec (IDbConnection conn, CoWebContext cxt) {

        switch (cxt.prm) {
            case "" :
                return CoAppWelcome.exec_home(conn,cxt);

            case "list":
                return exec_list(conn,cxt);

            case "search":
                return exec_search(conn,cxt);

            case "status":
                return exec_status(conn,cxt);

            case "history":
                return exec_history(conn,cxt);

            default:
                // The message is built from the description of cxt.oid looked up under "op",
                // followed by the raw id in brackets.
                cxt.errormsg =
                    "L\'operazione "+
                    CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)+
                    " ["+cxt.oid+"] non e\' implementata nel modulo SVC di questo sistema !";
                break;
        }

        return false;

    }

    /// <summary>
    /// Returns one &lt;name&gt; element with the id, the birth date as dd/MM/yyyy, the sex and the
    /// HTML-encoded surname and first name joined by a space. A null surname or first name becomes
    /// an empty string, and an id with no row (for example 0 when no person is current) yields an
    /// empty &lt;name/&gt;.
    /// </summary>
    private static string mkAna (IDbConnection conn ,int id) {
        string qs= "SELECT dt_nascita, sesso, cognome, nome FROM ta_ana WHERE id_ana="+id;
        IDbCommand cmd=conn.CreateCommand();
        cmd.CommandText=qs;
        IDataReader rs=cmd.ExecuteReader();
        if(!rs.Read()){
            rs.Close();
            return  "<name/>" ;
        }
        string res = "<name id=\'"+id+"\' dtn=\'"+rs.GetDateTime(0).ToString("dd/MM/yyyy")+"\' sex=\'"+rs.GetString(1) +"\'>";
        res+=(rs.IsDBNull(2)?"":HttpUtility.HtmlEncode(rs.GetString(2)))+" "+(rs.IsDBNull(3)?"":HttpUtility.HtmlEncode(rs.GetString(3)));
        res+="</name>";
        rs.Close();

        return res;
   }

    /// <summary>
    /// Builds &lt;verbs&gt; from the state transitions the user may apply. In both branches, the
    /// user's id_pro on the unit in ts_uteunt must not exceed the verb's id_pro.
    /// </summary>
    private static string mkVerbs (IDbConnection conn ,int statocurr ,int ute, int unt, string tpunt) {
        string qs= string.Empty;
        // A current state of 0 means the person is not in the workload. In that case only entry
        // verbs (null id_statocurr) qualify, and their target state must belong to the unit type
        // tpunt.
        if(statocurr==0){
            qs= "SELECT distinct tr_regstato.id_regstato, tr_regstato.verbo";
            qs+=" FROM tr_regstato, ts_uteunt, tr_stato";
            qs+=" WHERE tr_regstato.id_statocurr is null";
            qs+=" and tr_regstato.id_statonext=tr_stato.id_stato";
            // Single quotes are doubled so that the unit type stays one SQL string literal.
            qs+=" and tr_stato.tg_tpunt=\'"+(tpunt==null?null:tpunt.Replace("\'","\'\'"))+"\'";
            qs+=" and ts_uteunt.id_ute="+ute;
            qs+=" and ts_uteunt.id_unt="+unt;
            // ORDER BY 2 sorts the verbs by their text; distinct removes rows repeated by the
            // join.
            qs+=" and ts_uteunt.id_pro<=tr_regstato.id_pro ORDER BY 2";
        }
        else{
            qs= "SELECT distinct tr_regstato.id_regstato, tr_regstato.verbo";
            qs+=" FROM tr_regstato, ts_uteunt";
            qs+=" WHERE tr_regstato.id_statocurr="+statocurr;
            qs+=" and ts_uteunt.id_ute="+ute;
            qs+=" and ts_uteunt.id_unt="+unt;
            qs+=" and ts_uteunt.id_pro<=tr_regstato.id_pro ORDER BY 2";
        }
        IDbCommand cmd=conn.CreateCommand();
        cmd.CommandText=qs;
        IDataReader rs=cmd.ExecuteReader();
        string res="<verbs>";
        while(rs.Read()) res+="<verb id=\'"+rs.GetInt32(0)+"\'>"+rs.GetString(1)+"</verb>";
        res+="</verbs>";
        rs.Close();

        return res;
   }

    private static bool exec_list (IDbConnection conn , CoWebContext cxt) {

        // l'utente e l'unita' corrente
        int id_ute=Convert.ToInt32(cxt.uid);
        int id_unt=cxt.session.id_unt;

        // anagrafica corrente
        int id_ana=cxt.ReadNumber("id_ana") ;
        // Falls back to the session's person. If both are 0, mkAna returns <name/> and no workload
        // row is found.
        if(id_ana==0) id_ana=cxt.session.id_ana;

        // la descrizione dell'unita' e il carico associato
        if(id_unt==0) {
            cxt.ErrorDefault("Servizio senza unita' operativa!");
            return false;
        }
        string qs= "SELECT ds_unt, tg_tpunt FROM ts_unt WHERE id_unt="+id_unt;
        IDbCommand cmd= conn.CreateCommand();
        cmd.CommandText=qs;
        IDataReader rs=cmd.ExecuteReader();
        if(!rs.Read()){
          cxt.ErrorDefault("Unita' operativa non valida!");
          rs.Close();
          return false;
        }
        string unt=rs.IsDBNull(0)?"": rs.GetString(0);
        string tpunt=rs.IsDBNull(1)?"": rs.GetString(1);

        rs.Close();

        // la prima parte dell'xml
        string xs= "<service><name>"+HttpUtility.HtmlEncode(unt)+" ["+tpunt+"]</name>";

        // la parte relativa all'anagrafica e allo stato correnti
        xs+="<current_patient>";
        xs+=mkAna(conn,id_ana);
        qs="SELECT id_stato FROM tr_carico WHERE id_unt="+id_unt+" and id_ana="+id_ana;
        // A state of 0 makes mkVerbs offer entry verbs for the current person.
        int id_stato=CoDb.GetANumber(conn,qs);
        xs+=mkVerbs(conn,id_stato,id_ute,id_unt,tpunt);
        xs+="</current_patient>";

        // la seconda parte relativa alle anagrafiche e lo stato in carico

        xs+="<service_patients>";
        string queryn="SELECT count(x.id_ana)";
        string queryl="SELECT x.id_ana, x.id_stato, s.ds_stato, x.dt_stato";
        string qw=" FROM tr_carico x, tr_stato s, ta_ana a";
        qw+=" WHERE x.id_stato=s.id_stato and x.id_unt="+id_unt;
        qw+=" and x.id_ana=a.id_ana";
        string qo=" ORDER BY a.cognome, a.nome";

        // The count only sizes the arrays. Reading stops after 100 rows, and n is then reset to
        // the number of rows actually read.
        int n= CoDb.GetANumber(conn,queryn+qw);


        // Rows are buffered and the reader is closed before mkAna and mkVerbs open their own
        // readers, so only one reader is open on the connection at a time.
        int[] id_anas= new int[n];
        int[] id_stati= new int[n];
        string[] ds_stati= new string[n];

        cmd=conn.CreateCommand();
        cmd.CommandText=queryl+qw+qo;
        rs=cmd.ExecuteReader();
        int i=0;
        for (;i<100 && rs.Read();i++) {
            id_anas[i]=rs.GetInt32(0);
            id_stati[i]=rs.GetInt32(1);
            // The state label is followed by the time the state was entered, e.g. a state entered
            // at 14:05 shows "(14:05)".
            ds_stati[i]=rs.GetString(2)+" ("+rs.GetDateTime(3).ToString("HH:mm")+")";
        }
        rs.Close();
        n=i;

        // la seconda parte relativa alle anagrafiche e lo stato in carico
        for (i=0;i<n;i++){
            xs+="<service_patient>";
            xs+=mkAna(conn,id_anas[i]);
            xs+=mkVerbs(conn,id_stati[i],id_ute,id_unt,tpunt);
            xs+="<state>"+ds_stati[i]+"</state>";
            xs+="</service_patient>";
        }

        xs+="</service_patients></service>";

        cxt.Write("xml_service",xs);
        cxt.Write("page","Servizio");
        cxt.Write("template","svc\\service.aspx");

        return true;
    }

    private static bool exec_search(IDbConnection conn, CoWebContext cxt) {

        // get the parameters
        int r_id_unt=cxt.ReadNumber("id_unt");
        int r_id_ris=cxt.ReadNumber("id_ris");
        int r_id_ana=cxt.ReadNumber("id_ana");
        int r_id_ctr=cxt.ReadNumber("id_ctr");
        int r_id_att=cxt.ReadNumber("id_att");

        int r_criterio=cxt.ReadNumber("criterio");
        string r_type=cxt.Read("type");
        string r_inizio=cxt.Read("dt_inizio");
        string r_fine=cxt.Read("dt_fine");

        // set defaults
        if(r_id_ana==0 && r_id_unt==0) r_id_unt=cxt.session.id_unt;
        if(r_id_ris==0) r_id_ris=cxt.session.id_ris;

        // perform queaery

        string des,res;
        if(r_type=="fas") {
            // criterio is 1-based and is passed as criterio-1 to pick its label from the
            // comma-separated list.
            des="Fascicoli "+CoApp.utChoose("aperti,vuoti,chiusi,lavorati",r_criterio-1,",");
            res= CoAppFas.appFasSearch(conn,cxt,r_id_unt,r_id_ana,r_criterio,r_inizio,r_fine);
        }
        else if(r_type=="erz") {
            des="Erogazioni "+CoApp.utChoose("in corso,da refertare,chiuse",r_criterio-1,",");
            res= CoAppErz.appErzSearch(conn,cxt,r_id_unt,r_id_ris,r_id_ana,r_id_ctr,r_id_att,r_criterio,r_inizio,r_fine);
        }
        else des=res=string.Empty;

        // write output

        cxt.Write("des",des);
        cxt.Write("res_list",res);
        cxt.Write("page","Elenchi");
        cxt.Write("template","svc\\search.aspx");

        return true;
    }

    private static bool exec_status(IDbConnection conn,CoWebContext cxt){

        // l'utente e l'unita' corrente
        int id_ute=Convert.ToInt32(cxt.uid);
        int id_unt=cxt.session.id_unt;

        // anagrafica MANDATORY!
        int id_ana=cxt.ReadNumber("id_ana") ;
        if(id_ana==0){
          cxt.ErrorDefault("Anagrafica non specificata!");
          return false;
        }

        // lo stato o verbo MANDATORY
        int id_regstato=cxt.ReadNumber("id_regstato") ;
        if(id_regstato==0) {
            cxt.ErrorDefault("Codice registrazione stato non specificato!");
            return false;
        }

        // verifica consistenza del verbo (stato corrente e verbo corrispondano)
        string qs="SELECT id_statocurr, id_statonext FROM tr_regstato r, ts_uteunt uu";
        qs+=" WHERE r.id_regstato="+id_regstato+" and uu.id_unt="+id_unt;
        qs+=" and uu.id_ute="+id_ute +" and r.id_pro>=uu.id_pro";

        IDbCommand cmd=conn.CreateCommand();
        cmd.CommandText=qs;
        IDataReader rs=cmd.ExecuteReader();

        if(!rs.Read()){
          cxt.ErrorDefault("Diritti insufficienti!");
          rs.Close();
          return false;
        }

        // A null current state marks an entry verb. A null next state becomes 0, which removes the
        // person from the workload without adding a new state.
        int id_statocurr=rs.IsDBNull(0)?0:rs.GetInt32(0);
        int id_statonext=rs.IsDBNull(1)?0:rs.GetInt32(1);

        rs.Close();

        // A verb that starts from a state applies only if the person sits at exactly that state in
        // this unit. Their row is then deleted, so the insert below replaces it.
        if(id_statocurr>0){
          qs="SELECT count(id_ana) FROM tr_carico";
          qs+=" WHERE id_ana="+id_ana+" and id_unt="+id_unt+" and id_stato="+id_statocurr;
          if(CoDb.GetANumber(conn,qs)==0){
                cxt.ErrorDefault("Operazione non registrabile!");
                return false; // stato errato o anagrafica non presente nell'unita'
          }

          qs="DELETE FROM tr_carico WHERE id_unt="+id_unt+" and id_ana="+id_ana;
          cmd.CommandText=qs;
          cmd.ExecuteNonQuery();

        } else {
          // An entry verb needs the person only to exist in ta_ana.
          if(CoDb.GetANumber(conn,"SELECT count(*) FROM ta_ana WHERE id_ana="+id_ana)==0){
                cxt.ErrorDefault("Anagrafica sconosciuta!");
                return false; // anagrafica non presente nel sistema
          }
        }

        // The ? placeholder receives the timestamp added by AddParamDate. The parameters are
        // cleared so the same command can carry the history insert with its own date.
        if(id_statonext>0){
          qs="INSERT INTO tr_carico (id_unt, id_ana, id_stato, dt_stato, id_ute)";
          qs+=" VALUES (" +id_unt+","+id_ana+","+id_statonext+",?,"+id_ute+")";

          cmd.CommandText=qs;
          CoDb.AddParamDate(cxt,cmd,"@dts",DateTime.Now);
          cmd.ExecuteNonQuery();
          cmd.Parameters.Clear();

          // Remembering the person makes the list rendered below show them as current.
          cxt.session.id_ana=id_ana;
        }

        // Every accepted verb is logged, including verbs that remove the person from the workload.
        qs="INSERT INTO tr_history (id_ana, dt_history, id_unt, id_regstato, id_ute)";
        qs+=" VALUES (" +id_ana+",?,"+id_unt+","+id_regstato+","+id_ute+")";

        cmd.CommandText=qs;
        CoDb.AddParamDate(cxt,cmd,"@dth",DateTime.Now);
        cmd.ExecuteNonQuery();
        cmd.Parameters.Clear();

        // Ends by rendering the service view again, so the result of exec_list becomes the result
        // of this call.
        return exec_list(conn,cxt);
    }

    private static bool exec_history(IDbConnection conn,CoWebContext cxt){

        // ana corr
        int id_ana=cxt.ReadNumber("id_ana") ;

        // l'unita' corrente
        int id_unt=cxt.session.id_unt;

        if(id_ana==0){
            cxt.ErrorDefault("Anagrafica non specificata!");
            return false;
        }
        // la storia in carico
        string qs="SELECT h.dt_history, r.verbo";
        qs+=" FROM tr_history h, tr_regstato r WHERE h.id_regstato=r.id_regstato";
        qs+=" and h.id_ana="+id_ana+" and h.id_unt="+id_unt+" ORDER BY 1 DESC";
        IDbCommand cmd= conn.CreateCommand();
        cmd.CommandText=qs;
        IDataReader rs=cmd.ExecuteReader();
        string res="<tr class=\'reverse\'><td>#</td><td>Data</td><td>Ora</td><td>Evento</td></tr>\n";
        // d2 starts at the current time, not at a date, so the first row shows its full date. Each
        // later row shows "//" when it falls on the same day as the row before, e.g. two events on
        // one day show the date once.
        DateTime d2=DateTime.Now;
        DateTime d;
        string sd;
        string sv;
        for (int i=0;rs.Read() && i<250;i++) {
            d=rs.GetDateTime(0);
            sd= d.Date!=d2 ? d.ToString("dddd dd/MM/yyyy") : "//";
            sv= rs.GetString(1);

            // Row classes alternate between p and d, starting with p for the first row.
            res+= "<tr class=\'"+(i%2==0?"p":"d")+"\'>\n" ;
            res+="<td>"+(i+1)+"</td>\n";
            res+="<td align=\'center\'>"+sd+"</td>\n";
            res+="<td>"+d.ToString("HH:mm:ss")+"</td>\n";
            res+="<td>"+sv+"</td>\n</tr>\n";
            d2=d.Date;
        }
        rs.Close();

        // scrivo l'output

        cxt.Write("nominativo",CoDb.Id2Ds(conn,"ana",id_ana,cxt.dbType));
        cxt.Write("history_table",res);

        cxt.Write("page","Contatti");
        cxt.Write("template","svc\\history.aspx");

        return true;
    }
}
}
