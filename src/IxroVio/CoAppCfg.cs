/*
 * Serves the configuration pages of the CFG module. Exec picks a handler from cxt.prm, and most
 * handlers first apply at most one insert, update or delete that was posted as XML under the
 * context key "xml". They then query the affected table and write back into the context its rows
 * as tbldata XML, an edit form as tbledit XML, labels and a template path. The edit runs before
 * the query, so the redisplayed table shows the change. Handlers share no fields: they rely on the
 * session's id_pro, id_unt and id_ris, the request's dom value, and one IDbCommand each, reused
 * for the edit and the listing.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
namespace IxroVio
{
    /// <summary>
    /// Stateless holder of static handlers: the public constructor builds an empty instance, and
    /// all work goes through the static Exec entry point.
    /// </summary>
    public class CoAppCfg
    {
    public CoAppCfg(){}

    /// <summary>
    /// Returns the chosen handler's result. Each handler defined in this class returns true once it
    /// has written its page, except exec_uteauth when no user id is given. An unmatched cxt.prm
    /// yields false with cxt.errormsg set.
    /// </summary>
    public static bool Exec(IDbConnection conn, CoWebContext cxt)
    { switch(cxt.prm) {
            // An empty prm is delegated to the welcome page handler rather than to a handler of
            // this class.
            case "":	    return CoAppWelcome.exec_home(conn,cxt);
            // The three menu codes share exec_menu and differ only in the menutype passed: 1, 2 or
            // 3.
            case "menuh":	return exec_menu(conn,cxt,1);
            case "menus":	return exec_menu(conn,cxt,2);
            case "menua":	return exec_menu(conn,cxt,3);
            case "unterb":	return exec_unterb(conn,cxt);
            case "untdcb":	return exec_untdcb(conn,cxt);
            case "dom":	    return exec_dom(conn,cxt);
            case "ute":	    return exec_ute(conn,cxt);
            case "unt":	    return exec_unt(conn,cxt);
            case "ris":	    return exec_ris(conn,cxt);
            case "untris":  return exec_untris(conn,cxt);
            case "uteris":  return exec_uteris(conn,cxt);
            case "uteunt":  return exec_uteunt(conn,cxt);
            case "utes":	return exec_utes(conn,cxt);
            case "uteauth": return exec_uteauth(conn,cxt);
            }
        // Fallback for unknown codes: the operation's description is looked up by cxt.oid through
        // CoDb.Id2Ds, so the message names it, and the bracketed raw id follows it.
        cxt.errormsg= "L'operazione "+CoDb.Id2Ds
        (conn,"op",cxt.oid,cxt.dbType)+" ["+cxt.oid+"] non e' implementata nel modulo CFG di questo sistema !";
        return false;}

    /// <summary>
    /// Builds a menu XML fragment whose items depend on menutype and on the session profile id_pro,
    /// where a lower id_pro unlocks more items. For example, in menutype 1 a profile of 3 passes
    /// the &lt;=3 and &lt;=4 tests but not &lt;=2, giving three items, while profile 1 or 2 gets
    /// all five.
    /// </summary>
    static bool exec_menu(IDbConnection conn, CoWebContext cxt,int menutype)
    {  string menu = "";
       // The menu title is chosen from id_pro values 1 to 4, one title per profile.
       if(cxt.session.id_pro==1)
            menu="<menu title='Profilo Amministratore'>";
       else if(cxt.session.id_pro==2)
            menu="<menu title='Profilo Superutente'>";
       else if(cxt.session.id_pro==3)
            menu="<menu title='Profilo Utente'>";
       else if(cxt.session.id_pro==4)
            menu="<menu title='Profilo Visitatore'>";
       // Each case adds items in tiers. The tests use <=, so every tier open to a higher id_pro is
       // also open to all lower ones.
       switch(menutype)
       { case 1:
            if(cxt.session.id_pro<=2)
            {menu+="<item tag='doc' prm='tpdoc' hint='Permette di definire (in XML) la struttura dei documenti'>Tipi di Documentazione XML</item>";
            menu+="<item tag='doc' prm='tmplt' hint='Permette di definire (in XSL) i modi di visualizzare i documenti'>Moduli di Visualizzazione XSLT</item>";}
            if(cxt.session.id_pro<=3)
            {menu+="<item tag='cfg' prm='unterb' hint='Imposta le attività erogate dalla risorsa in questa unità'>Prestazioni Erogabili</item>";
            menu+="<item tag='cfg' prm='untdcb' hint='Seleziona i tipi di documento adottati nella unità operativa'>Documenti Utilizzabili</item>";}
            if(cxt.session.id_pro<=4)
            menu+="<item tag='welcome' prm='woedit' hint='Imposta le preferenze di lavoro per la sessione'>Preferenze di lavoro</item>";
        break;
        // Menutype 2 covers master tables: only id_pro 1 sees Domains, while users, units and
        // resources need id_pro 2 or lower.
        case 2:
            if(cxt.session.id_pro<=1)
            menu+="<item tag='cfg' prm='dom' hint='Permette di definire i Domini'>Domini</item>";
            if(cxt.session.id_pro<=2)
            {menu+="<item tag='cfg' prm='ute' hint='Permette di definire gli Utenti del Dominio'>Utenti</item>";
            menu+="<item tag='cfg' prm='unt' hint='Permette di definire le Unità Operative del Dominio'>Unità Operative</item>";
            menu+="<item tag='cfg' prm='ris' hint='Permette di definire le Risorse del Dominio'>Risorse</item>";}
        break;
        // Menutype 3 lists the association screens, which all require id_pro 2 or lower, so
        // profiles 3 and 4 get only the title and no items.
        case 3:
            if(cxt.session.id_pro<=2)
            {menu+="<item tag='cfg' prm='utes' hint='Abilitazioni applicative degli Utenti'>Abilitazioni</item>";
            menu+="<item tag='cfg' prm='untris' hint='Abilitazioni Unità / Risorse'>Unità/Risorse</item>";
            menu+="<item tag='cfg' prm='uteris' hint='Abilitazioni Utenti / Risorse'>Utenti/Risorse</item>";
            menu+="<item tag='cfg' prm='uteunt' hint='Abilitazioni Utenti / Unità'>Utenti/Unità</item>";}
        break;}
        // Closed after the switch, whatever menutype was chosen.
        menu+="</menu>";
        // The submenu XML, page title and template path are handed to the context for the
        // rendering page to pick up.
        cxt.Write("submenu",menu);
        cxt.Write("page","Menu");
        cxt.Write("template","main\\submenu.aspx");
        return true;}

    /// <summary>
    /// Manages the activities offered by the session's resource in the session's unit, stored in
    /// tp_erb. The optional posted edit is applied first. Then up to 250 rows for the same unit and
    /// resource are listed, with the activity description joined in from tp_att.
    /// </summary>
    static bool exec_unterb(IDbConnection conn, CoWebContext cxt)
    {   string sql; string tg_tpctr,xml;
        int i,num,id_broker;
        // Both ids come from the session, so inserts and the listing are scoped to the current
        // unit and resource, and the posted XML has no field to choose them.
        int id_unt = cxt.session.id_unt;
        int id_ris = cxt.session.id_ris;
        IDbCommand SqlCmd = conn.CreateCommand();

        // The key is deleted right after reading, so later steps that read "xml" from the same
        // context do not see the posted edit again.
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         // The do/while(false) is a breakable block. Any missing node, parse error or failed
         // statement breaks out with done still false, which triggers the invalid-request message
         // after the loop.
         do
         {XmlDocument XmlDoc= new XmlDocument();
         // With a null resolver, LoadXml does not fetch external DTDs or entities referenced by
         // the posted text.
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         // op selects the statement. It is compared case-sensitively with update, delete and
         // insert.
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // The row key k is the existing id_erb: insert must send 0 and update a positive value.
         int k_erb = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='ATT']");       if(!iter.MoveNext()){break;}
         int id_att = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='TPCTR']");     if(!iter.MoveNext()){break;}
         // The contract type stays a string and is bound as a parameter, while the numeric fields
         // are concatenated into the SQL text.
         String tpctr= iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='BRKR']");      if(!iter.MoveNext()){break;}
         id_broker= CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='VAL']");       if(!iter.MoveNext()){break;}
         int val= CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='WTM']");       if(!iter.MoveNext()){break;}
         int wtm= CoApp.utString2Number(iter.Current.Value);
         
         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && k_erb >0 && id_att>0)
         {
          // Update needs a positive key and activity. tg_tpctr is set only when TPCTR is
          // non-empty, so an empty contract type leaves the stored value as it was.
          SqlCmd.CommandText = "UPDATE tp_erb SET id_att="+id_att;
          if(tpctr.Length>0) {SqlCmd.CommandText+=", tg_tpctr=?"; CoDb.AddParam(SqlCmd,"?",tpctr);}
          SqlCmd.CommandText+=", id_broker="+id_broker+", durata="+val+", attesa="+wtm+" WHERE id_erb="+k_erb;
          cxt.Write("info","Aggiornamento effettuato!");
         }else if(operation=="delete")
         {SqlCmd.CommandText = "DELETE FROM tp_erb WHERE id_erb="+k_erb;
          cxt.Write("info","Cancellazione effettuata!");
         }else if(operation=="insert" && k_erb==0 && id_att>0)
         {k_erb=CoDb.NewId(conn,"SELECT MAX(id_erb) FROM tp_erb");
          SqlCmd.CommandText = "INSERT INTO tp_erb";
          // The optional tg_tpctr column and its ? placeholder are added together, keeping one
          // parameter per placeholder. Example: an empty tpctr gives seven columns with seven
          // literal values and no parameter.
          SqlCmd.CommandText+=" (id_erb,id_att,id_unt,id_ris"+(tpctr.Length>0 ? ",tg_tpctr" :"")+",id_broker,durata,attesa) VALUES";
          SqlCmd.CommandText+=" ("+k_erb+","+id_att+","+id_unt+","+id_ris+(tpctr.Length>0? ",?":"")+","+id_broker+","+val+","+wtm+")";
          if(tpctr.Length>0) CoDb.AddParam(SqlCmd,"?",tpctr);
          cxt.Write("info","Inserimento effettuato!");
         }
         // Runs the single statement. A database error is appended to xml together with the SQL
         // text, and the block ends as unsuccessful.
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         done = true;} while(false);
         // Parameters are cleared on every path, because SqlCmd is reused for the SELECT below,
         // which has no placeholders.
         SqlCmd.Parameters.Clear();
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // The listing is filtered to the session's unit and resource and ordered by contract type,
       // then activity description.
       sql ="SELECT e.id_erb, e.id_att, a.ds_att, e.tg_tpctr, e.id_broker, e.durata, e.attesa";
       sql+=" FROM tp_erb e, tp_att a";
       sql+=" WHERE e.id_att=a.id_att and e.id_unt="+id_unt+" and e.id_ris="+id_ris;
       sql+=" ORDER BY e.tg_tpctr, a.ds_att";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Attività</td><td>Tipo di contratto</td><td>Agente di prenotazione</td><td>Durata prevista</td><td>Tempo di attesa</td></tr>");
       xml="<tbldata>";
       // At most 250 rows are emitted. Each r carries id_erb as k, and most f cells repeat their
       // raw value in an id attribute. NULL numbers become 0 and NULL strings become empty.
       for(i=0;reader.Read() && i<250;i++)
       {
        xml+="<r k='"+reader.GetInt32(     0)+"'>";
        xml+="<f id='"+reader.GetInt32(     1)+"'>"+reader.GetInt32(     1)+"</f>";
        // The activity description is HTML-encoded before it goes into the XML text.
        xml+="<f>"+(reader.IsDBNull(         2)? "":HttpUtility.HtmlEncode(reader.GetString(      2)))+"</f>";
        tg_tpctr=(reader.IsDBNull(                  3)? "":reader.GetString(      3));
        xml+="<f id='"+tg_tpctr+"'>"+ tg_tpctr+"</f>";
        num=(reader.IsDBNull(                     4)? 0:reader.GetInt32(       4));
        xml+="<f id='"+num+"'>"+ num+"</f>";
        num=(reader.IsDBNull(                     5)? 0:reader.GetInt32(       5));
        xml+="<f id='"+num+"'>"+ num+"</f>";
        num=(reader.IsDBNull(                     6)? 0:reader.GetInt32(       6));
        xml+="<f id='"+num+"'>"+ num+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);

       // Edit form definition: each field id matches an f name read from the posted XML above
       // (ATT, TPCTR, BRKR, VAL, WTM), so renaming one side means renaming the other.
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='ATT' label='Attività' type='number' mandatory='S'>";
       xml+="<look set='1' post='N' id='DS_ATT' tag='att'/></field>";
       
       xml+="<field set='2' post='S' id='TPCTR' label='Tipo contratto' type='select' mandatory='S'>";
       // Contract types are offered from the distinct values found in tp_ctr.
       xml+=CoDb.MakeOptionList(conn,"select distinct tg_tpctr, tg_tpctr from tp_ctr order by 1","",true)+"</field>";
       
       xml+="<field set='3' post='S' id='BRKR' label='Agente prenotazione' type='select' mandatory='N'>";
       // Brokers are limited to those belonging to the session resource.
       xml+=CoDb.MakeOptionList(conn,"SELECT\tid_broker, ds_broker FROM tb_broker WHERE id_ris="+id_ris+" ORDER BY ds_broker",0,false)+"</field>";
       
       xml+="<field set='4' post='S' id='VAL' label='Durata' type='number' mandatory='S'/>";
       xml+="<field set='5' post='S' id='WTM' label='Tempo attesa' type='number' mandatory='N'/>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       // autoprm carries this handler's own prm code, the same one Exec maps back to this method.
       cxt.Write("autoprm","unterb");
       cxt.Write("page","Prestazioni erogabili");
       // The context line reads resource @ unit, with both ids resolved to descriptions through
       // CoDb.Id2Ds.
       cxt.Write("contesto",CoDb.Id2Ds(conn,"ris",id_ris,cxt.dbType)+" @ "+CoDb.Id2Ds(conn,"unt",id_unt,cxt.dbType));
       cxt.Write("elenco","Elenco delle attività erogate");
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages which document types from td_tpdoc are usable in the session's unit, each optionally
    /// tied to an activity, stored in td_dcb. The flow is the same edit-then-list as exec_unterb,
    /// but the listing is buffered into arrays before the XML is built.
    /// </summary>
    static bool exec_untdcb(IDbConnection conn, CoWebContext cxt)
    {   string sql; string id_att,xml;
        int i;
        int[] k_dcb;
        string[] cmp_att;
        int[] k_tpd;
        string[] cmp_tpd;

        int id_unt = cxt.session.id_unt;
        IDbCommand SqlCmd = conn.CreateCommand();

        xml = cxt.Read("xml");
        cxt.Delete("xml");

        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // k is the existing id_dcb: insert requires 0 and update a positive value.
         int k_dcb_new = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='TPD']");       if(!iter.MoveNext()){break;}
         int k_tpd_new = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='ATT']");       if(!iter.MoveNext()){break;}
         // The activity is kept as text, and empty means no activity. An empty value is stored as
         // NULL on update and left out of the column list on insert.
         String cmp_att_new= iter.Current.Value;
         
         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && k_dcb_new >0 && k_tpd_new>0)
         {
          SqlCmd.CommandText = "UPDATE td_dcb SET id_tpdoc="+k_tpd_new;
          // An empty activity writes id_att=null explicitly, so an update can clear an activity
          // that was set before.
          if(cmp_att_new.Length>0) {SqlCmd.CommandText+=", id_att=?"; CoDb.AddParam(SqlCmd,"?",cmp_att_new);}
          else                     SqlCmd.CommandText+=", id_att=null";
          SqlCmd.CommandText+=" WHERE id_dcb="+k_dcb_new;
          cxt.Write("info","Aggiornamento effettuato!");
         }else if(operation=="delete")
         {SqlCmd.CommandText = "DELETE FROM td_dcb WHERE id_dcb="+k_dcb_new;
          cxt.Write("info","Cancellazione effettuata!");
         }else if(operation=="insert" && k_dcb_new ==0 && k_tpd_new>0)
         {k_dcb_new = CoDb.NewId(conn,"SELECT MAX(id_dcb) FROM td_dcb");
          SqlCmd.CommandText = "INSERT INTO td_dcb";
          // Example: TPD=4 with an empty ATT gives columns id_dcb, id_unt, id_tpdoc and three
          // literal values with no parameter. With ATT set, id_att and one ? are appended to the
          // two lists.
          SqlCmd.CommandText+=" (id_dcb,id_unt,id_tpdoc"+(cmp_att_new.Length>0 ? ",id_att" :"")+") VALUES";
          SqlCmd.CommandText+=" ("+k_dcb_new+","+id_unt+","+k_tpd_new+(cmp_att_new.Length>0? ",?":"")+")";
          if(cmp_att_new.Length>0) CoDb.AddParam(SqlCmd,"?",cmp_att_new);
          cxt.Write("info","Inserimento effettuato!");
         }
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         done = true;} while(false);
         // Cleared whether or not the block succeeded, because SqlCmd is reused for the listing
         // query.
         SqlCmd.Parameters.Clear();
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // The same FROM/WHERE text (sql2) serves both the COUNT and the row query, so the count
       // matches the rows the join selects at that moment.
       sql ="SELECT COUNT(d.id_dcb)";
       String sql1="SELECT d.id_dcb, d.id_att, d.id_tpdoc, td.ds_tpdoc";
       String sql2= " FROM td_dcb d, td_tpdoc td";
       sql2+=" WHERE d.id_tpdoc=td.id_tpdoc and d.id_unt="+id_unt;
       String sql3= " ORDER BY d.id_att, td.ds_tpdoc";
       // nrows sizes the four parallel arrays. Reading stops at the smaller of nrows and 250, so
       // rows added after the count cannot overflow the arrays.
       int nrows = CoDb.GetANumber(conn,sql+sql2);
	   k_dcb=new int[nrows];
	   cmp_att=new string[nrows];
	   k_tpd=new int[nrows];
	   cmp_tpd=new string[nrows];
       SqlCmd.CommandText= sql1+sql2+sql3;
       IDataReader reader = SqlCmd.ExecuteReader();
       // Rows are copied out and the reader closed before the XML loop, so the per-row CoDb.Id2Ds
       // lookups on the same connection run with no reader open.
       for(i=0;i<250 && i<nrows && reader.Read();i++)
       {k_dcb[i]=reader.GetInt32(0);
	    // reader[1].ToString() keeps the activity as text whatever its column type; NULL becomes
	    // an empty string.
	    cmp_att[i]=reader.IsDBNull(1) ? "":reader[1].ToString();
	        k_tpd[i]=reader.GetInt32(2);
	    cmp_tpd[i]=reader[3].ToString();}
       reader.Close();

       cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Attività</td><td>Tipo di documento</td></tr>");
       xml="<tbldata>";
       for(i=0;i<250 && i<nrows;i++)
       {
        xml+="<r k='"+k_dcb[i]+"'>";
        id_att = cmp_att[i];
        xml+="<f id='"+id_att+"'>"+id_att+"</f><f>";
        // The activity text is parsed back to a number for the description lookup. An empty or
        // non-numeric value throws and is swallowed, leaving the description cell empty; for
        // example an empty activity yields an empty id attribute and an empty second cell.
        try{int k_att = int.Parse(id_att);
        xml+=HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"att",k_att,cxt.dbType));}catch(Exception) 
        {}xml+="</f>";

        // The document type description comes from the buffered join and is HTML-encoded here.
        xml+="<f id='"+k_tpd[i]+"'>"+HttpUtility.HtmlEncode(cmp_tpd[i])+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);

       xml="<tbledit>";
       // ATT is optional here, matching the null handling in the edit branches above.
       xml+="<field set='0' post='S' id='ATT' label='Attività' type='number' mandatory='N'>";
       xml+="<look set='1' post='N' id='DS_ATT' tag='att'/></field>";
       
       xml+="<field set='2' post='S' id='TPD' label='Tipo documento' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_tpdoc, ds_tpdoc from td_tpdoc order by 2",0,true)+"</field>";
       
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","untdcb");
       cxt.Write("page","Documenti utilizzabili");
       cxt.Write("contesto",CoDb.Id2Ds(conn,"unt",id_unt,cxt.dbType));
       cxt.Write("elenco","Elenco dei documenti in uso");
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages domains in ts_dom. Unlike the other master tables, the new id is taken from the
    /// posted ID_DOM field instead of being generated.
    /// </summary>
    static bool exec_dom(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i;
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // k is the existing id_dom being edited; the ID_DOM field below is only used by insert.
         int id_dom_new = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='ID_DOM']");    if(!iter.MoveNext()){break;}
         int id_dom = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='DS_DOM']");    if(!iter.MoveNext()){break;}
         String ds_dom= iter.Current.Value;
         
         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && id_dom_new >0)
         {SqlCmd.CommandText = "UPDATE ts_dom SET ds_dom=? WHERE id_dom="+id_dom_new;
          CoDb.AddParam(SqlCmd,"?",ds_dom);
          cxt.Write("info","Aggiornamento effettuato!");
         }else if(operation=="delete")
         {SqlCmd.CommandText = "DELETE FROM ts_dom WHERE id_dom="+id_dom_new;
          cxt.Write("info","Cancellazione effettuata!");
         }else if(operation=="insert" && id_dom_new==0 && id_dom>0)
         {SqlCmd.CommandText = "INSERT INTO ts_dom (id_dom, ds_dom) VALUES ("+id_dom+",?)";
          CoDb.AddParam(SqlCmd,"?",ds_dom);
          cxt.Write("info","Inserimento effettuato!");
         }else break;
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         // Cleared after a successful execute, ahead of the listing query on the same command.
         SqlCmd.Parameters.Clear();
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // All domains are listed, ordered by description, with no scoping to the session.
       sql="SELECT id_dom, ds_dom FROM ts_dom ORDER BY 2";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Dominio</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {xml+="<r k='"+reader.GetInt32(0)+"'>";
        xml+="<f>"+reader.GetInt32(0)+"</f>";
        xml+="<f>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='ID_DOM' label='Codice Dominio' type='number' mandatory='S'/>";
       xml+="<field set='1' post='S' id='DS_DOM' label='Descrizione' type='icstring' length='100'/>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","dom");
       cxt.Write("page","Domini del sistema");
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages the users in ts_ute for one domain, each linked by id_ana to a personal record in
    /// ta_ana.
    /// </summary>
    static bool exec_ute(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i,id_dom;
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        // The domain comes from the request's dom value and falls back to cxt.dom when that reads
        // as 0. The domain picker built at the end posts dom back to switch it.
        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         int id_ute_new = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='ID_ANA']");    if(!iter.MoveNext()){break;}
         int id_ana_new = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='NOTA']");      if(!iter.MoveNext()){break;}
         String nota    = iter.Current.Value;
         
         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && id_ute_new>0 && id_ana_new>0)
         {
          SqlCmd.CommandText = "UPDATE ts_ute SET id_ana="+id_ana_new+", nota=? WHERE id_ute="+id_ute_new;
          CoDb.AddParam(SqlCmd,"?",nota);
          cxt.Write("info","Aggiornamento effettuato!");
         }else if(operation=="delete" && id_ute_new>0)
         {SqlCmd.CommandText = "DELETE FROM ts_ute WHERE id_ute="+id_ute_new;
          cxt.Write("info","Cancellazione effettuata!");
         }else if(operation=="insert" && id_ute_new==0 && id_ana_new>0)
         {id_ute_new=CoDb.NewId(conn,"SELECT MAX(id_ute) FROM ts_ute");
          SqlCmd.CommandText = "INSERT INTO ts_ute (id_ute, id_ana, id_dom, nota, dt_inizio)";
          SqlCmd.CommandText+=" VALUES ("+id_ute_new+","+id_ana_new+","+id_dom+",?,?)";
          CoDb.AddParam(SqlCmd,"?",nota);
          // There are two ? placeholders, note then date, and the parameters are added in that
          // order. The date is made by formatting Now as dd/MM/yyyy and parsing that text back, so
          // the stored value has no time part.
          CoDb.AddParamDate(cxt,SqlCmd,"?",System.DateTime.Parse(System.DateTime.Now.ToString("dd/MM/yyyy")));
          cxt.Write("info","Inserimento effettuato!");
         }else break;
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         SqlCmd.Parameters.Clear();
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // Joined with ta_ana for names and ordered by surname, the third column.
       sql="SELECT u.id_ute, u.id_ana, a.cognome, a.nome, u.nota, u.dt_inizio, u.dt_fine";
       sql+=" FROM ts_ute u, ta_ana a WHERE u.id_dom= "+id_dom;
       sql+=" AND u.id_ana=a.id_ana ORDER BY 3";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td># Anagrafico</td><td>Nominativo</td><td>Note</td><td>Data Inizio</td><td>Data Fine</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {xml+="<r k='"+reader.GetInt32(0)+"'>";
        xml+="<f id='"+reader.GetInt32(1)+"'>"+reader.GetInt32(1)+"</f>";
        // Surname and first name are encoded separately and joined with a space.
        xml+="<f>"+(reader.IsDBNull(2)? "":HttpUtility.HtmlEncode(reader.GetString(2)))+" "+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(4)? "":HttpUtility.HtmlEncode(reader.GetString(4)))+"</f>";
        // Dates are rendered as dd/MM/yyyy, and a NULL date gives an empty cell.
        xml+="<f>"+(reader.IsDBNull(5)? "":reader.GetDateTime(5).ToString("dd/MM/yyyy"))+"</f>";
        xml+="<f>"+(reader.IsDBNull(6)? "":reader.GetDateTime(6).ToString("dd/MM/yyyy"))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='ID_ANA' label='Utente' type='number' mandatory='S'>";
       xml+="<look set='1' post='N' id='DS_ANA' tag='ana'/></field>";
       xml+="<field set='2' post='S' id='NOTA' label='Nota' type='icstring' length='100'/>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","ute");
       cxt.Write("page","Utenti");
       // The domain picker is embedded as HTML in the elenco caption. Its onchange resubmits to
       // cfg/ute, which re-enters this handler with the new dom value.
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"ute\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Elenco degli utenti in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages the operational units in ts_unt for one domain. The flow is the same as exec_ute but
    /// with more fields, including an optional superior unit id_ger.
    /// </summary>
    static bool exec_unt(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml, tpunt;
        int i,id_dom;
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // k is the unit being edited. Insert requires 0 and generates a new id.
         int id_unt_new = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='ID_UNT']");    if(!iter.MoveNext()){break;}
         int id_unt     = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='DS_UNT']");    if(!iter.MoveNext()){break;}
         String ds_unt    = iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='CD_UNT']");    if(!iter.MoveNext()){break;}
         String cd_unt    = iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='TG_TPUNT']");  if(!iter.MoveNext()){break;}
         String tg_tpunt    = iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='ID_GER']");    if(!iter.MoveNext()){break;}
         // A non-positive ID_GER is left out of an insert, while update writes it as given, 0
         // included.
         int id_ger    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='IND']");       if(!iter.MoveNext()){break;}
         String indirizzo    = iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='TEL']");       if(!iter.MoveNext()){break;}
         String telefono    = iter.Current.Value;

         iter =nav.Select("/edit/r/f[@n='EM']");        if(!iter.MoveNext()){break;}
         String email    = iter.Current.Value;

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && id_unt_new >0)
         {
          // Six ? placeholders are bound in text order: ds_unt, cd_unt, tg_tpunt, then indirizzo,
          // telefono and email after the literal id_ger. Reordering the SET list means reordering
          // the AddParam calls to match.
          SqlCmd.CommandText = "UPDATE ts_unt SET ds_unt=?, cd_unt=?, tg_tpunt=?,id_ger="+id_ger;
          SqlCmd.CommandText+= ",indirizzo=?, telefono=?, email=? WHERE id_unt="+id_unt_new;
          CoDb.AddParam(SqlCmd,"?",ds_unt);
          CoDb.AddParam(SqlCmd,"?",cd_unt);
          CoDb.AddParam(SqlCmd,"?",tg_tpunt);
          CoDb.AddParam(SqlCmd,"?",indirizzo);
          CoDb.AddParam(SqlCmd,"?",telefono);
          CoDb.AddParam(SqlCmd,"?",email);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete" && id_unt_new >0)
         {SqlCmd.CommandText = "DELETE FROM ts_unt WHERE id_unt="+id_unt_new;
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_unt_new==0)
         {id_unt_new=CoDb.NewId(conn,"SELECT MAX(id_unt) FROM ts_unt");
          // The column list and the value list gain id_ger together, and only when id_ger>0.
          // Example: id_ger=0, id_dom=2 and new id 15 give VALUES (15,?,?,?,2,?,?,?,?), seven
          // parameters with the date last.
          SqlCmd.CommandText = "INSERT INTO ts_unt (id_unt, ds_unt, cd_unt, tg_tpunt, id_dom, "
          +(id_ger>0 ? "id_ger," :"")+" indirizzo, telefono, email, dt_inizio)";
          SqlCmd.CommandText+=" VALUES ("+id_unt_new+",?,?,?,"+id_dom+(id_ger>0? ("," +id_ger): "")+",?,?,?,?)";
          CoDb.AddParam(SqlCmd,"?",ds_unt);
          CoDb.AddParam(SqlCmd,"?",cd_unt);
          CoDb.AddParam(SqlCmd,"?",tg_tpunt);
          CoDb.AddParam(SqlCmd,"?",indirizzo);
          CoDb.AddParam(SqlCmd,"?",telefono);
          CoDb.AddParam(SqlCmd,"?",email);
          CoDb.AddParamDate(cxt,SqlCmd,"?",System.DateTime.Parse(System.DateTime.Now.ToString("dd/MM/yyyy")));
          cxt.Write("info","Inserimento effettuato!");
         }else break;
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         SqlCmd.Parameters.Clear();
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // Units of the chosen domain, ordered by name. id_ger is shown as a number, 0 when NULL.
       sql="SELECT u.id_unt, u.ds_unt, u.cd_unt, u.tg_tpunt, u.id_ger, u.indirizzo, u.telefono, u.email, u.dt_inizio, u.dt_fine";
       sql+=" FROM ts_unt u WHERE u.id_dom= "+id_dom;
       sql+=" ORDER BY u.ds_unt";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Unità</td><td>Codice</td><td>Tipo Unità</td><td>Id Sup.</td><td>Indirizzo</td><td>Telefono</td><td>eMail</td><td>Data Inizio</td><td>Data Fine</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {xml+="<r k='"+reader.GetInt32(0)+"'>";
        xml+="<f>"+reader.GetInt32(0)+"</f>";
        xml+="<f>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(2)? "":HttpUtility.HtmlEncode(reader.GetString(2)))+"</f>";
        tpunt=(reader.IsDBNull(3)? "":reader.GetString(3));
        xml+="<f id='"+tpunt+"'>"+tpunt+"</f>";
        
        xml+="<f>"+(reader.IsDBNull(4)? 0:reader.GetInt32(4))+"</f>";
        xml+="<f>"+(reader.IsDBNull(5)? "":HttpUtility.HtmlEncode(reader.GetString(5)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(6)? "":HttpUtility.HtmlEncode(reader.GetString(6)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(7)? "":HttpUtility.HtmlEncode(reader.GetString(7)))+"</f>";
        
        xml+="<f>"+(reader.IsDBNull(8)? "":reader.GetDateTime(8).ToString("dd/MM/yyyy"))+"</f>";
        xml+="<f>"+(reader.IsDBNull(9)? "":reader.GetDateTime(9).ToString("dd/MM/yyyy"))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='ID_UNT' label='Identificativo Unità' type='number' mandatory='S'/>";
       xml+="<field set='1' post='S' id='DS_UNT' label='Nome Unità' type='icstring' length='100'/>";
       xml+="<field set='2' post='S' id='CD_UNT' label='Codice Esterno' type='icstring' length='10'/>";
       xml+="<field set='3' post='S' id='TG_TPUNT' label='Tipo Unità' type='select' mandatory='S'>";
       // Unit type options come from the distinct values already present in ts_unt, so only types
       // some unit already uses can be picked here.
       xml+=CoDb.MakeOptionList(conn,"select distinct tg_tpunt, tg_tpunt from ts_unt order by 1","",true)+"</field>";
       xml+="<field set='4' post='S' id='ID_GER' label='Id. Unità Superiore' type='number' />";
       xml+="<field set='5' post='S' id='IND' label='Indirizzo' type='icstring' length='100' />";
       xml+="<field set='6' post='S' id='TEL' label='Telefono' type='icstring' length='100' />";
       xml+="<field set='7' post='S' id='EM' label='eMail' type='icstring' length='100' />";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","unt");
       cxt.Write("page","Unità Operative");
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"unt\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Elenco delle unità operative in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages resources in ts_ris for one domain: name, external code and start date. The flow is
    /// the same as exec_unt.
    /// </summary>
    static bool exec_ris(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i,id_dom;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // k selects the row for update and delete; insert requires 0.
         int id_ris_new = CoApp.utString2Number(iter.Current.GetAttribute("k",nav.NamespaceURI));
         
         iter =nav.Select("/edit/r/f[@n='ID_RIS']");    if(!iter.MoveNext()){break;}
         int id_ris    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='DS_RIS']");    if(!iter.MoveNext()){break;}
         String ds_ris    = iter.Current.Value;
         
         iter =nav.Select("/edit/r/f[@n='CD_RIS']");    if(!iter.MoveNext()){break;}
         String cd_ris    = iter.Current.Value;

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && id_ris_new >0)
         {
          SqlCmd.CommandText = "UPDATE ts_ris SET ds_ris=?, cd_ris=? WHERE id_ris="+id_ris_new;
          CoDb.AddParam(SqlCmd,"?",ds_ris);
          CoDb.AddParam(SqlCmd,"?",cd_ris);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete" && id_ris_new >0)
         {SqlCmd.CommandText = "DELETE FROM ts_ris WHERE id_ris="+id_ris_new;
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_ris_new==0)
         {id_ris_new=CoDb.NewId(conn,"SELECT MAX(id_ris) FROM ts_ris");
          SqlCmd.CommandText = "INSERT INTO ts_ris (id_ris, ds_ris, cd_ris, id_dom, dt_inizio)";
          SqlCmd.CommandText+=" VALUES ("+id_ris_new+",?,?,"+id_dom+",?)";
          CoDb.AddParam(SqlCmd,"?",ds_ris);
          CoDb.AddParam(SqlCmd,"?",cd_ris);
          CoDb.AddParamDate(cxt,SqlCmd,"?",System.DateTime.Parse(System.DateTime.Now.ToString("dd/MM/yyyy")));
          cxt.Write("info","Inserimento effettuato!");
         }else break;
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         SqlCmd.Parameters.Clear();
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // Resources in the chosen domain, ordered by name.
       sql="SELECT r.id_ris, r.ds_ris, r.cd_ris, r.dt_inizio, r.dt_fine";
       sql+=" FROM ts_ris r WHERE r.id_dom= "+id_dom;
       sql+=" ORDER BY r.ds_ris";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Risorsa</td><td>Codice</td><td>Data Inizio</td><td>Data Fine</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {xml+="<r k='"+reader.GetInt32(0)+"'>";
        xml+="<f>"+reader.GetInt32(0)+"</f>";
        xml+="<f>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(2)? "":HttpUtility.HtmlEncode(reader.GetString(2)))+"</f>";
        xml+="<f>"+(reader.IsDBNull(3)? "":reader.GetDateTime(3).ToString("dd/MM/yyyy"))+"</f>";
        xml+="<f>"+(reader.IsDBNull(4)? "":reader.GetDateTime(4).ToString("dd/MM/yyyy"))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='ID_RIS' label='Identificativo Risorsa' type='number' mandatory='S'/>";
       xml+="<field set='1' post='S' id='DS_RIS' label='Nome Risorsa' type='icstring' length='100'/>";
       xml+="<field set='2' post='S' id='CD_RIS' label='Codice Esterno' type='icstring' length='10'/>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","ris");
       cxt.Write("page","Risorse Erogatrici");
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"ris\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Elenco delle risorse erogatrici in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Manages unit-resource associations in ts_untris, each carrying a profile id_pro. Rows have
    /// no single id: the key is the pair written as id_unt:id_ris.
    /// </summary>
    static bool exec_untris(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i,id_dom,id_unt,id_ris,id_pro;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         // The key stays a string here and is split on ':' for update and delete.
         String key        = iter.Current.GetAttribute("k",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r/f[@n='UNT']");       if(!iter.MoveNext()){break;}
         id_unt    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='RIS']");       if(!iter.MoveNext()){break;}
         id_ris    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='PRO']");       if(!iter.MoveNext()){break;}
         id_pro    = CoApp.utString2Number(iter.Current.Value);

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && key.Length >=3 && id_unt>0 && id_ris>0)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "UPDATE ts_untris SET id_unt="+id_unt+",id_ris="+id_ris+",id_pro="+id_pro;
          SqlCmd.CommandText+=" WHERE id_unt="+CoApp.utString2Number(ss[0])+" and id_ris="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete" && key.Length >=3)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "DELETE FROM ts_untris";
          SqlCmd.CommandText+=" WHERE id_unt="+CoApp.utString2Number(ss[0])+" and id_ris="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_unt>0 && id_ris>0)
         {SqlCmd.CommandText = "INSERT INTO ts_untris (id_unt, id_ris, id_pro)";
          SqlCmd.CommandText+=" VALUES ("+id_unt+","+id_ris+","+id_pro+")";
          cxt.Write("info","Inserimento effettuato!");
         }
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // The join requires both the unit and the resource to be in the chosen domain. Rows are
       // ordered by unit, then resource description.
       sql="SELECT x.id_unt, x.ds_unt, y.id_ris, y.ds_ris, xy.id_pro, p.ds_pro";
       sql+=" FROM ts_unt x, ts_ris y, ts_untris xy, ts_pro p";
       sql+=" WHERE x.id_unt=xy.id_unt and y.id_ris=xy.id_ris and xy.id_pro=p.id_pro and x.id_dom="+id_dom+" and y.id_dom="+id_dom;
       sql+=" ORDER BY 2,4";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>Unità</td><td>Risorsa</td><td>Profilo</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {id_unt = reader.GetInt32(0);
        id_ris = reader.GetInt32(2);
        id_pro = reader.GetInt32(4);
        // k rebuilds the id_unt:id_ris pair that update and delete split. Each f id holds the raw
        // id next to the encoded description.
        xml+="<r k='"+id_unt+":"+id_ris+"'>";
        xml+="<f id='"+id_unt+"'>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="<f id='"+id_ris+"'>"+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</f>";
        xml+="<f id='"+id_pro+"'>"+(reader.IsDBNull(5)? "":HttpUtility.HtmlEncode(reader.GetString(5)))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='UNT' label='U.Op.' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_unt, ds_unt from ts_unt where id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='1' post='S' id='RIS' label='Risorsa' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_ris, ds_ris from ts_ris where id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='2' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
       // Profile options come from ts_pro for all domains.
       xml+=CoDb.MakeOptionList(conn,"select id_pro, ds_pro from ts_pro order by 2",1,true);
       xml+="</field>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","untris");
       cxt.Write("page","Unità / Risorse");
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"untris\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Associazioni Unità-Risorse in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Same flow as exec_untris, for user-resource pairs in ts_uteris keyed id_ute:id_ris.
    /// </summary>
    static bool exec_uteris(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i,id_dom,id_ute,id_ris,id_pro;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         String key        = iter.Current.GetAttribute("k",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r/f[@n='UTE']");       if(!iter.MoveNext()){break;}
         id_ute    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='RIS']");       if(!iter.MoveNext()){break;}
         id_ris    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='PRO']");       if(!iter.MoveNext()){break;}
         id_pro    = CoApp.utString2Number(iter.Current.Value);

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && key.Length >=3 && id_ute>0 && id_ris>0)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "UPDATE ts_uteris SET id_ute="+id_ute+",id_ris="+id_ris+",id_pro="+id_pro;
          SqlCmd.CommandText+=" WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_ris="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete" && key.Length >=3)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "DELETE FROM ts_uteris";
          SqlCmd.CommandText+=" WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_ris="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_ute>0 && id_ris>0)
         {SqlCmd.CommandText = "INSERT INTO ts_uteris (id_ute, id_ris, id_pro)";
          SqlCmd.CommandText+=" VALUES ("+id_ute+","+id_ris+","+id_pro+")";
          cxt.Write("info","Inserimento effettuato!");
         }
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // The user's display name is built by CoDb.opConcat for the connection's dbType, from nome
       // and cognome.
       sql="SELECT x.id_ute,"+CoDb.opConcat(cxt.dbType,"a.nome","a.cognome")+", y.id_ris, y.ds_ris, xy.id_pro, p.ds_pro";
       sql+=" FROM ts_ute x, ts_ris y, ts_uteris xy, ts_pro p, ta_ana a";
       // ta_ana is joined in for the name, and both the user and the resource must belong to the
       // chosen domain.
       sql+=" WHERE x.id_ana=a.id_ana and x.id_ute=xy.id_ute and y.id_ris=xy.id_ris and xy.id_pro=p.id_pro and x.id_dom="+id_dom+" and y.id_dom="+id_dom;
       sql+=" ORDER BY 2,4";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>Utente</td><td>Risorsa</td><td>Profilo</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {id_ute = reader.GetInt32(0);
        id_ris = reader.GetInt32(2);
        id_pro = reader.GetInt32(4);
        xml+="<r k='"+id_ute+":"+id_ris+"'>";
        xml+="<f id='"+id_ute+"'>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="<f id='"+id_ris+"'>"+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</f>";
        xml+="<f id='"+id_pro+"'>"+(reader.IsDBNull(5)? "":HttpUtility.HtmlEncode(reader.GetString(5)))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='UTE' label='Utente' type='select' mandatory='S'>";
       // User options show the same concatenated name as the listing.
       xml+=CoDb.MakeOptionList(conn,"select u.id_ute,"+CoDb.opConcat(cxt.dbType,"a.nome","a.cognome")+" FROM ta_ana a, ts_ute u WHERE u.id_ana=a.id_ana and u.id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='1' post='S' id='RIS' label='Risorsa' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_ris, ds_ris from ts_ris where id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='2' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_pro, ds_pro from ts_pro order by 2",1,true);
       xml+="</field>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","uteris");
       cxt.Write("page","Utenti / Risorse");
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"uteris\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Associazioni Utenti-Risorse in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Same flow as exec_untris, for user-unit pairs in ts_uteunt keyed id_ute:id_unt.
    /// </summary>
    static bool exec_uteunt(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int i,id_dom,id_ute,id_unt,id_pro;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        xml = cxt.Read("xml");
        cxt.Delete("xml");

        id_dom = cxt.ReadNumber("dom");if(id_dom == 0) id_dom = cxt.dom;
        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         String key        = iter.Current.GetAttribute("k",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r/f[@n='UTE']");       if(!iter.MoveNext()){break;}
         id_ute    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='UNT']");       if(!iter.MoveNext()){break;}
         id_unt    = CoApp.utString2Number(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='PRO']");       if(!iter.MoveNext()){break;}
         id_pro    = CoApp.utString2Number(iter.Current.Value);

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && key.Length >=3 && id_ute>0 && id_unt>0)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "UPDATE ts_uteunt SET id_ute="+id_ute+",id_unt="+id_unt+",id_pro="+id_pro;
          SqlCmd.CommandText+=" WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_unt="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete" && key.Length >=3)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "DELETE FROM ts_uteunt";
          SqlCmd.CommandText+=" WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_unt="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_ute>0 && id_unt>0)
         {SqlCmd.CommandText = "INSERT INTO ts_uteunt (id_ute, id_unt, id_pro)";
          SqlCmd.CommandText+=" VALUES ("+id_ute+","+id_unt+","+id_pro+")";
          cxt.Write("info","Inserimento effettuato!");
         }
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="ERRORE: " +ex.ToString()+" IN "+SqlCmd.CommandText;break;}
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

       // Both the user and the unit are filtered to the chosen domain.
       sql="SELECT x.id_ute,"+CoDb.opConcat(cxt.dbType,"a.nome","a.cognome")+", y.id_unt, y.ds_unt, xy.id_pro, p.ds_pro";
       sql+=" FROM ta_ana a, ts_ute x, ts_unt y, ts_uteunt xy, ts_pro p";
       sql+=" WHERE a.id_ana=x.id_ana and x.id_ute=xy.id_ute and y.id_unt=xy.id_unt and xy.id_pro=p.id_pro and x.id_dom="+id_dom+" and y.id_dom="+id_dom;
       sql+=" ORDER BY 2,4";
       SqlCmd.CommandText=sql;
       IDataReader reader = SqlCmd.ExecuteReader();
       cxt.Write("header_tbldata","<tr class='reverse'><td>Utente</td><td>Unità</td><td>Profilo</td></tr>");
       xml="<tbldata>";
       for(i=0;reader.Read() && i<250;i++)
       {id_ute = reader.GetInt32(0);
        id_unt = reader.GetInt32(2);
        id_pro = reader.GetInt32(4);
        xml+="<r k='"+id_ute+":"+id_unt+"'>";
        xml+="<f id='"+id_ute+"'>"+(reader.IsDBNull(1)? "":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
        xml+="<f id='"+id_unt+"'>"+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</f>";
        xml+="<f id='"+id_pro+"'>"+(reader.IsDBNull(5)? "":HttpUtility.HtmlEncode(reader.GetString(5)))+"</f>";
        xml+="</r>";}
        xml+="</tbldata>";
       reader.Close();
       cxt.Write("xml_tbldata",xml);
       
       xml="<tbledit>";
       xml+="<field set='0' post='S' id='UTE' label='Utente' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select u.id_ute,"+CoDb.opConcat(cxt.dbType,"a.nome","a.cognome")+" FROM ta_ana a, ts_ute u WHERE u.id_ana=a.id_ana and u.id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='1' post='S' id='UNT' label='Unità' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_unt, ds_unt from ts_unt where id_dom="+id_dom+" order by 2",0,false);
       xml+="</field>";
       xml+="<field set='2' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
       xml+=CoDb.MakeOptionList(conn,"select id_pro, ds_pro from ts_pro order by 2",1,true);
       xml+="</field>";
       xml+="</tbledit>";
       cxt.Write("xml_tbledit",xml);
       cxt.Write("autoprm","uteunt");
       cxt.Write("page","Utenti / Unità");
       String SelectDom= "\n<SELECT name ='dom' onchange='fSubmit(frm,\"cfg\",\"uteunt\")'>\n";
       SelectDom+=CoDb.MakeOptionList(conn,"select id_dom, ds_dom from ts_dom order by 2",id_dom,true);
       SelectDom+=   "\n</SELECT>\n";
       cxt.Write("elenco","Associazioni Utenti-Unità in "+SelectDom);
       cxt.Write("template","cfg\\cfgtbledit_auto.aspx");
       return true;}

    /// <summary>
    /// Read-only user list, produced as HTML table rows rather than XML and rendered by
    /// uteview.aspx; there is no edit step.
    /// </summary>
    static bool exec_utes(IDbConnection conn, CoWebContext cxt)
    {   string sql="SELECT u.id_ute, u.id_ana, a.cognome, a.nome, a.codicefiscale, u.id_dom, d.ds_dom, u.nota";
        sql+=" FROM ts_ute u, ta_ana a, ts_dom d";
        sql+=" WHERE u.id_ana=a.id_ana and u.id_dom=d.id_dom";
        // Profile 1 sees users of every domain, and any higher id_pro is limited to cxt.dom. The
        // request's dom value is not consulted here.
        if(cxt.session.id_pro>1) sql+=" and u.id_dom="+cxt.dom;
        sql+=" ORDER BY a.cognome, a.nome";
        string html;
        int i;
        int id_ute, id_ana;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        SqlCmd.CommandText=sql;
        IDataReader reader = SqlCmd.ExecuteReader();
        html="<tr class='reverse'><td align='center'>#</td><td align='center'>Codice Utente</td><td align='center'>Codice Anagrafico</td><td align='center'>Nominativo</td><td align='center'>Codice Fiscale</td><td>Dominio</td><td>Note</td></tr>\n";
        // At most 250 rows. Rows alternate class p and d by i%2 and are numbered from 1.
        for(i=0;reader.Read() && i<250;i++)
        {id_ute = reader.GetInt32(0);
         id_ana = reader.GetInt32(1);
         html+="<tr class='"+(i%2 == 0 ? "p":"d") +"'>\n<td>"+(i+1)+"</td>\n";
         // The user id link calls lfAuth with id_ute and the name link calls lfAna with id_ana;
         // both are client-side functions the rendering page has to define.
         html+="<td align='center'><a href='#' title='autorizzazioni utente' onclick='lfAuth(\""+id_ute+"\")'>"+id_ute+"</a></td>\n";
         html+="<td>"+id_ana+"</td>\n";
         html+="<td><a href='#' title='dettaglio anagrafe' onclick='lfAna(\""+id_ana+"\")'>"+(reader.IsDBNull(2)? "":HttpUtility.HtmlEncode(reader.GetString(2)))+" "+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</a></td>\n";
         html+="<td>"+(reader.IsDBNull(4)? "":HttpUtility.HtmlEncode(reader.GetString(4)))+"</td>\n";
         // The cell's title holds the numeric domain id and its text the domain description.
         html+="<td title='"+(reader.IsDBNull(5)? 0:reader.GetInt32(5))+"'>"+(reader.IsDBNull(6)? "":HttpUtility.HtmlEncode(reader.GetString(6)))+"</td>\n";
         html+="<td>"+(reader.IsDBNull(7)? "":HttpUtility.HtmlEncode(reader.GetString(7)))+"</td>\n</tr>\n";}
        reader.Close();
        cxt.Write("ute_table",html);
        cxt.Write("page","Utenti Abilitati");
        cxt.Write("template","cfg\\uteview.aspx");
        return true;}

  /// <summary>
  /// Produces a text dump of the tree under nav. An element contributes its qualified name, a tab
  /// and its namespace URI, a text node a tab and its value, and each child's dump is prefixed with
  /// a break tag. The parent's name is repeated after its children. Example: an element a holding
  /// text x gives a, tab, break, tab, x, a.
  /// </summary>
  public static string RecursiveWalk(XPathNavigator nav)
    {string ret= string.Empty;
     switch(nav.NodeType)
     {case XPathNodeType.Element: 
        if(nav.Prefix==string.Empty)
             ret+= nav.LocalName;
        else ret+=nav.Prefix+":"+nav.LocalName;
         ret+="\t"+nav.NamespaceURI; break;
      case XPathNodeType.Text : 
         ret+="\t"+nav.Value; break;}
      // The navigator goes to the first child, across the siblings and back to the parent, so each
      // call ends on the node it started from.
      if(nav.MoveToFirstChild())
      {do {ret = ret+"<br/>"+RecursiveWalk(nav);} while (nav.MoveToNext());
      nav.MoveToParent();
      // nav.Name is the prefixed name, which matches what the element branch above produced.
      if(nav.NodeType==XPathNodeType.Element) ret+= nav.Name;}
      return ret;}

    /// <summary>
    /// Edits the applications one user is authorized for, with the profile held in each, in
    /// ts_auth. The user id is required in the request, and the page is rendered with
    /// uteauth_auto.aspx.
    /// </summary>
    static bool exec_uteauth(IDbConnection conn, CoWebContext cxt)
    {   string sql; string xml;
        int id_ute = 0;int id_app = 0;int id_pro = 0;
        int i;
        
        IDbCommand SqlCmd = conn.CreateCommand();
        // A missing or zero id_ute stops here with an error and false, before anything is written
        // or queried.
        if((id_ute = cxt.ReadNumber("id_ute")) == 0)
        {cxt.errormsg = "Codice Utente Non Specificato !";return false;}
        cxt.Write("usr",CoDb.Id2Ds(conn,"ute",id_ute,cxt.dbType));
        xml = cxt.Read("xml");

        if(xml.Length==0) // discriminare insert/update/delete
        {} else
        {bool done = false;
         do
         {XmlDocument XmlDoc= new XmlDocument();
         XmlDoc.XmlResolver = null;
         try {XmlDoc.LoadXml(xml);} 
         catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         XPathNavigator nav = XmlDoc.CreateNavigator();
         XPathNodeIterator iter;
         
         // estrazione struttura XML del recordset recuperando
         iter =nav.Select("/edit");if(!iter.MoveNext()){break;}
         String operation = iter.Current.GetAttribute("op",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r");                   if(!iter.MoveNext()){break;}
         String key        = iter.Current.GetAttribute("k",nav.NamespaceURI);
         
         iter =nav.Select("/edit/r/f[@n='APP']");       if(!iter.MoveNext()){break;}
         // APP and PRO go through Convert.ToInt32, which throws on empty or non-numeric text
         // instead of yielding a number as CoApp.utString2Number is used to do elsewhere.
         id_app    = System.Convert.ToInt32(iter.Current.Value);
         
         iter =nav.Select("/edit/r/f[@n='PRO']");       if(!iter.MoveNext()){break;}
         id_pro    = System.Convert.ToInt32(iter.Current.Value);

         // scrittura SQL condizionata per il caso specifico
         if(operation.CompareTo("update")==0 && id_app>0 && id_pro>0)
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "UPDATE ts_auth SET id_app="+id_app+", id_pro="+id_pro+" WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_app="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Aggiornamento effettuato!");
         }
         else if(operation=="delete")
         {String[] ss = key.Split(':');
          SqlCmd.CommandText = "DELETE FROM ts_auth WHERE id_ute="+CoApp.utString2Number(ss[0])+" and id_app="+CoApp.utString2Number(ss[1]);
          cxt.Write("info","Cancellazione effettuata!");
         }
         else if(operation=="insert" && id_app>0 && id_pro>0)
         {SqlCmd.CommandText = "INSERT INTO ts_auth (id_ute,id_app,id_pro) VALUES ("+id_ute+","+id_app+","+id_pro+")";
          cxt.Write("info","Inserimento effettuato!");
         }
         try
         {SqlCmd.ExecuteNonQuery();
         }catch(Exception ex) 
         {xml+="<br/>ERRORE: <i>" +ex.ToString()+"</i>";break;}
         done = true;} while(false);
         if(!done)
         cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");}

        // Authorizations of this user only, ordered by application id.
        sql="SELECT g.id_app, g.id_pro, a.ds_app, p.ds_pro";
        sql+=" FROM ts_auth g, ts_app a, ts_pro p";
        sql+=" WHERE g.id_ute="+id_ute+" and g.id_app=a.id_app and g.id_pro=p.id_pro ORDER BY 1";
        SqlCmd.CommandText=sql;
        IDataReader reader = SqlCmd.ExecuteReader();
        cxt.Write("header_tbldata","<tr class='reverse'><td>Applicazione</td><td>Profilo</td></tr>");
        xml="<tbldata>";
        for(i=0;reader.Read() && i<250;i++)
        {id_app = reader.GetInt32(0);
         id_pro = reader.GetInt32(1);
         // k is the id_ute:id_app pair that update and delete split.
         xml+="<r k='"+id_ute+":"+id_app+"'>";
         xml+="<f id='"+id_app+"'>"+(reader.IsDBNull(2)? "":HttpUtility.HtmlEncode(reader.GetString(2)))+"</f>";
         xml+="<f id='"+id_pro+"'>"+(reader.IsDBNull(3)? "":HttpUtility.HtmlEncode(reader.GetString(3)))+"</f>";
         xml+="</r>";}
         xml+="</tbldata>";
        reader.Close();
        cxt.Write("xml_tbldata",xml);
       
        xml="<tbledit>";
        xml+="<field set='0' post='S' id='APP' label='Applicazione' type='select' mandatory='S'>";
        // Both option lists are ordered by id rather than by description.
        xml+=CoDb.MakeOptionList(conn,"select id_app, ds_app from ts_app order by 1",0,false);
        xml+="</field>";
        xml+="<field set='1' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
        xml+=CoDb.MakeOptionList(conn,"select id_pro, ds_pro from ts_pro order by 1",0,false);
        xml+="</field>";
        xml+="</tbledit>";
        cxt.Write("xml_tbledit",xml);
        cxt.Write("page","Autorizzazioni Utente");
        cxt.Write("template","cfg\\uteauth_auto.aspx");
    return true;}
}}
