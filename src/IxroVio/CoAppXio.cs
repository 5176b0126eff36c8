/*
 * Dispatches requests of the XIO module, chosen by cxt.prm, to static handlers that work on the
 * tx_ioop table of stored operations and hand their output to the page as named values written
 * into the web context. Rows are visible to a session only when their id_unt is null or equals the
 * session's unit, and their id_pro is not below the session's id_pro. The management handler
 * applies an edit posted as XML before reloading the editable grid. The run handler executes the
 * SQL text stored in a row's value column and renders the result as HTML table rows. Each
 * successful handler ends by writing a page title and a template path and returning true.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Data;
using System.Web;

namespace IxroVio {

/// <summary>
/// Holds only static handlers; instances keep no state.
/// </summary>
public class CoAppXio {

  public CoAppXio() {}

//==============================================================================
   public static bool Exec(IDbConnection conn, CoWebContext cxt) {
   //---------------------------------------------------------------------------

      switch( cxt.prm ) {
         // An empty prm goes to the welcome home page, not to this module's menu.
         case "":	 return CoAppWelcome.exec_home(conn,cxt);
         case "menu":    return exec_menu(conn,cxt);
         case "ioop":	 return exec_ioop_management(conn,cxt);
         case "list":	 return exec_ioop_list(conn,cxt);
         case "run":	 return exec_ioop_run(conn,cxt);
      }

      // Any other prm ends here; the message names the operation by looking up cxt.oid in the "op"
      // table through CoDb.Id2Ds, and false reports the failure to the caller.
      cxt.errormsg = "L'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)
                     +" ["+cxt.oid+"] non e' implementata nel modulo XIO di questo sistema !";
      return(false);
   }

//==============================================================================
private static bool exec_menu(IDbConnection conn, CoWebContext cxt) {
//------------------------------------------------------------------------------
   string menu=string.Empty;

   if(cxt.session.id_pro==1) menu="<menu title='Profilo Amministratore'>";
   else if(cxt.session.id_pro==2) menu="<menu title='Profilo Superutente'>";
   else if(cxt.session.id_pro==3) menu="<menu title='Profilo Utente'>";
   else if(cxt.session.id_pro==4) menu="<menu title='Profilo Visitatore'>";

   // A lower id_pro grants more: only id_pro 1 or below sees the definitions item, up to 3 sees
   // the list of authorized operations, and id_pro 4 gets a menu with no items.
   if(cxt.session.id_pro<=1) menu+="<item tag='xio' prm='ioop' hint='Definizione operazioni'>Definizioni</item>";
   if(cxt.session.id_pro<=3) menu+="<item tag='xio' prm='list' hint='Lista delle operazioni autorizzate'>Operazioni autorizzate</item>";
   menu+="</menu>";
   cxt.Write("submenu",menu);
   cxt.Write("page","Import/Export dei Dati");
   cxt.Write("template","main\\submenu.aspx");
   return(true);
}

//==============================================================================
private static bool exec_ioop_run(IDbConnection conn, CoWebContext cxt) {
//------------------------------------------------------------------------------
   int i,j,id_ioop;
   string q,h,ds_ioop;
   IDbCommand cmd=conn.CreateCommand();

   id_ioop=cxt.ReadNumber("id_ioop");
   // id_ioop is an int, so it enters the SQL as digits. With the profile test, a session with
   // id_pro 3 can run rows with id_pro 3 or 4 but not 2.
   q="SELECT ds_ioop, value FROM tx_ioop WHERE id_ioop="+id_ioop;
   q+=" and (id_unt is null or id_unt="+cxt.session.id_unt+") and id_pro>="+cxt.session.id_pro;
   cmd.CommandText=q;
   IDataReader reader=cmd.ExecuteReader();
   if(!reader.Read()) {
      reader.Close();
      cxt.ErrorDefault("L'operazione "+id_ioop+" non e' eseguibile in questo contesto!");
      return(false);
   }
   // The description is HTML-encoded once here because it reaches the page both in the error text
   // and as ds_ioop.
   ds_ioop=reader.IsDBNull(0)?"":HttpUtility.HtmlEncode(reader.GetString(0));
   q=reader.IsDBNull(1)?"":reader.GetString(1);
   // The reader must be closed before the same command runs the stored statement held in q.
   reader.Close();
   if(q.Length==0) {
      cxt.ErrorDefault("L'operazione "+ds_ioop+" non ha un'istruzione da eseguire!");
      return(false);
   }

   cmd.CommandText=q;
   reader=cmd.ExecuteReader();
   h=string.Empty;
   // A statement that returns columns is rendered as a table; one that returns none is reported by
   // RecordsAffected.
   if(reader.FieldCount>0) {
      h="<tr class='reverse'><td>#</td>";
      for(j=0; j<reader.FieldCount; j++) h+="<td>"+HttpUtility.HtmlEncode(reader.GetName(j))+"</td>";
      h+="</tr>\n";
      // At most 250 rows are rendered, and i ends as the count reported: a 1000-row result shows
      // "250 righe lette".
      for(i=0; reader.Read() && i<250; i++) {
         // Rows alternate classes p and d by even or odd index; the first cell is the 1-based row
         // number.
         h+="<tr class='"+(i%2==0?"p":"d")+"'><td>"+(i+1)+"</td>";
         // Each value is HTML-encoded and NULL becomes an empty cell.
         for(j=0; j<reader.FieldCount; j++) h+="<td>"+(reader.IsDBNull(j)?"":HttpUtility.HtmlEncode(reader[j].ToString()))+"</td>";
         h+="</tr>\n";
      }
      cxt.Write("esito",i+" righe lette");
   }
   else cxt.Write("esito",reader.RecordsAffected+" righe modificate");
   reader.Close();

   cxt.Write("ds_ioop",ds_ioop);
   cxt.Write("list_table",h);
   cxt.Write("page","Esecuzione dell'operazione");
   cxt.Write("template","xio\\ioopresult.aspx");
   return(true);
}

//==============================================================================
private static bool exec_ioop_management(IDbConnection conn, CoWebContext cxt) {
//------------------------------------------------------------------------------
   int i,id_ioop;
   string q1,q2,xml;
   IDbCommand cmd=conn.CreateCommand();

   xml=cxt.Read("xml");cxt.Delete("xml");
   if(xml.Length>0) {
     XmlDocument xmlDoc = new XmlDocument();
     // With no resolver the parser does not fetch external DTDs or entities referenced by the
     // posted text.
     xmlDoc.XmlResolver = null;
     // On a parse error the exception text is appended to xml and shown in the invalid-request
     // message.
     try { xmlDoc.LoadXml(xml); }
     catch(Exception ex) { xml=xml+"<br/>ERRORE: <i>"+ex.ToString()+"</i>"; goto exit_update; }

      XPathNavigator xmlNav = xmlDoc.CreateNavigator();

      // Each of the following lookups must match, so all seven fields must be present even for a
      // delete, or the edit is reported invalid.
      XPathNodeIterator nodeIter = xmlNav.Select("/edit");
      if(!nodeIter.MoveNext()) goto exit_update;
      string op=nodeIter.Current.GetAttribute("op",xmlNav.NamespaceURI);

      nodeIter=xmlNav.Select("/edit/r");
      if(!nodeIter.MoveNext()) goto exit_update;
      // The k attribute carries the row id; 0 marks a new row to insert.
      id_ioop=CoApp.utString2Number(nodeIter.Current.GetAttribute("k",xmlNav.NamespaceURI));

      nodeIter=xmlNav.Select("/edit/r/f[@n='DS']");
      if(!nodeIter.MoveNext()) goto exit_update;
      string ds_ioop=nodeIter.Current.Value;

      nodeIter=xmlNav.Select("/edit/r/f[@n='UNT']");if(!nodeIter.MoveNext()) goto exit_update;
      int id_unt=CoApp.utString2Number(nodeIter.Current.Value);

      nodeIter=xmlNav.Select("/edit/r/f[@n='PRO']");if(!nodeIter.MoveNext()) goto exit_update;
      int id_pro=CoApp.utString2Number(nodeIter.Current.Value);

      nodeIter=xmlNav.Select("/edit/r/f[@n='MODE']");if(!nodeIter.MoveNext()) goto exit_update;
      string mode=nodeIter.Current.Value;

      nodeIter=xmlNav.Select("/edit/r/f[@n='PARAM']");if(!nodeIter.MoveNext()) goto exit_update;
      string param=nodeIter.Current.Value;

      nodeIter=xmlNav.Select("/edit/r/f[@n='TARGET']");if(!nodeIter.MoveNext()) goto exit_update;
      string target=nodeIter.Current.Value;

      nodeIter=xmlNav.Select("/edit/r/f[@n='VALUE']");if(!nodeIter.MoveNext()) goto exit_update;
      string value=nodeIter.Current.Value;

      // update and delete need an id above 0, insert needs id 0; any other combination is reported
      // invalid.
      if(op.CompareTo("update")==0 && id_ioop>0) {
         q1="UPDATE tx_ioop SET ";
         // Empty text fields are stored as NULL; others are bound as positional ? parameters,
         // added in the same order as their placeholders appear in the text.
         if(ds_ioop.Length==0) q1+="ds_ioop=null";
         else { q1+="ds_ioop=?"; CoDb.AddParam(cmd,"?",ds_ioop); }
         // A unit of 0 or less is stored as NULL, making the row visible to every unit.
         q1+=",id_unt="+((id_unt>0)?(""+id_unt):"null");
         q1+=",id_pro="+id_pro;
         if(mode.Length==0) q1+=",mode=null";
         else { q1+=",mode=?"; CoDb.AddParam(cmd,"?",mode); }
         if(param.Length==0) q1+=",param=null";
         else { q1+=",param=?"; CoDb.AddParam(cmd,"?",param); }
         if(target.Length==0) q1+=",target=null";
         else { q1+=",target=?"; CoDb.AddParam(cmd,"?",target); }
         if(value.Length==0) q1+=",value=null";
         else { q1+=",value=?"; CoDb.AddParam(cmd,"?",value); }
         q1+=" WHERE id_ioop="+id_ioop;
         cxt.Write("info","Aggiornamento effettuato!");
         cmd.CommandText=q1;
      }
      else if(op=="delete" && id_ioop>0) {
         q1="DELETE FROM tx_ioop WHERE id_ioop="+id_ioop;
         cxt.Write("info","Cancellazione effettuata!");
         cmd.CommandText=q1;
      }
      else if(op=="insert" && id_ioop==0) {
         q1="id_ioop"; q2="?";
         // The new id is bound first, matching the leading ? in q2.
         id_ioop=CoDb.NewId(conn,"SELECT MAX(id_ioop) FROM tx_ioop");
         CoDb.AddParam(cmd,"?",id_ioop);
         if(ds_ioop.Length>0) { q1+=",ds_ioop"; q2+=",?"; CoDb.AddParam(cmd,"?",ds_ioop); }
         // Integer columns are written inline; columns whose value is empty or 0 are left out of
         // the insert.
         if(id_unt>0) { q1+=",id_unt"; q2+=","+id_unt; }
         if(id_pro>0) { q1+=",id_pro"; q2+=","+id_pro; }
         if(mode.Length>0) { q1+=",mode"; q2+=",?"; CoDb.AddParam(cmd,"?",mode); }
         if(param.Length>0) { q1+=",param"; q2+=",?"; CoDb.AddParam(cmd,"?",param); }
         if(target.Length>0) { q1+=",target"; q2+=",?"; CoDb.AddParam(cmd,"?",target); }
         if(value.Length>0) { q1+=",value"; q2+=",?"; CoDb.AddParam(cmd,"?",value); }
         cmd.CommandText="INSERT INTO tx_ioop ("+q1+") VALUES ("+q2+")";
         cxt.Write("info","Inserimento effettuato!");
      }
      else goto exit_update;

      // On failure the error and the failing command text are appended to xml for the
      // invalid-request message.
      try { cmd.ExecuteNonQuery(); }
      catch(Exception ex) {
         xml=xml+"ERRORE: "+ex.ToString()+" IN "+cmd.CommandText;
         goto exit_update;
      }
      // The command is reused for the reload query, which must run without this edit's bound
      // values.
      cmd.Parameters.Clear();
      goto exit_reload;
      // Reached only by jumps from the edit path; a successful edit skips it and goes to
      // exit_reload.
      exit_update:
      cxt.Write("info","Operazione richiesta non valida: ["+HttpUtility.HtmlEncode(xml)+"]");
   }

   exit_reload:

   q1="SELECT a.id_ioop, a.ds_ioop, a.id_unt, ' ', a.id_pro, b.ds_pro, a.mode, a.param, a.target, a.value";
   // The first half lists rows with no unit, filtered by the session profile; the blank literal
   // stands in for the unit description so both halves of the UNION have matching columns.
   q1+=" FROM tx_ioop a, ts_pro b WHERE a.id_unt is null and a.id_pro=b.id_pro and a.id_pro>="+cxt.session.id_pro;
   q1+=" UNION ";
   q1+="SELECT x.id_ioop, x.ds_ioop, x.id_unt, w.ds_unt, x.id_pro, z.ds_pro, x.mode, x.param, x.target, x.value";
   // The second half lists rows of units linked to user cxt.uid in ts_uteunt, filtered by the
   // profile held for that unit rather than the session profile.
   q1+=" FROM tx_ioop x, ts_uteunt y, ts_unt w, ts_pro z WHERE y.id_ute="+cxt.uid+" and x.id_unt=y.id_unt and x.id_unt=w.id_unt and x.id_pro=z.id_pro and x.id_pro>=y.id_pro";
   cmd.CommandText=q1;
   IDataReader reader=cmd.ExecuteReader();

   cxt.Write("header_tbldata","<tr class='reverse'><td>ID</td><td>Operazione</td><td>Unità</td><td>Profilo</td><td>Modo</td><td>Parametri</td><td>Target</td><td>Valore</td></tr>");
   xml="<tbldata>";
   // At most 250 rows; each r element has the id as k plus eight f elements matching the eight
   // header columns.
   for(i=0; reader.Read() && i<250; i++) {
      xml+="<r k='"+reader.GetInt32(0)+"'>";
      xml+="<f>"+reader.GetInt32(0)+"</f>";
      xml+="<f>"+(reader.IsDBNull(1)?"":HttpUtility.HtmlEncode(reader.GetString(1)))+"</f>";
      // Unit and profile fields carry the numeric id in the id attribute; no unit gives id='0',
      // which an edit turns back into NULL.
      if(reader.IsDBNull(2)) xml+="<f id='0'></f>";
      else xml+="<f id='"+reader.GetInt32(2)+"'>"+HttpUtility.HtmlEncode(reader.GetString(3))+"</f>";
      xml+="<f id='"+reader.GetInt32(4)+"'>"+HttpUtility.HtmlEncode(reader.GetString(5))+"</f>";
      xml+="<f>"+(reader.IsDBNull(6)?"":HttpUtility.HtmlEncode(reader.GetString(6)))+"</f>";
      xml+="<f>"+(reader.IsDBNull(7)?"":HttpUtility.HtmlEncode(reader.GetString(7)))+"</f>";
      xml+="<f>"+(reader.IsDBNull(8)?"":HttpUtility.HtmlEncode(reader.GetString(8)))+"</f>";
      xml+="<f>"+(reader.IsDBNull(9)?"":HttpUtility.HtmlEncode(reader.GetString(9)))+"</f>";
      xml+="</r>";
   }
   xml+="</tbldata>";
   reader.Close();
   cxt.Write("xml_tbldata",xml);

   // Field ids DS through VALUE match the f[@n=...] names read back by the edit path above.
   xml="<tbledit>";
   xml+="<field set='0' post='N' id='ID' label='#' type='number'/>";
   xml+="<field set='1' post='S' id='DS' label='Operazione' type='icstring' length='100' mandatory='S'/>";
   xml+="<field set='2' post='S' id='UNT' label='Unità' type='select' mandatory='S'>";
      // Unit options are limited to the current domain cxt.dom.
      xml+=CoDb.MakeOptionList(conn,"select id_unt, ds_unt FROM ts_unt WHERE id_dom="+cxt.dom+" order by 2",0,false)+"</field>";
   xml+="<field set='3' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
      xml+=CoDb.MakeOptionList(conn,"select id_pro, ds_pro FROM ts_pro order by 2",0,true)+"</field>";
   xml+="<field set='4' post='S' id='MODE' label='Modo' type='string' length='1'/>";
   xml+="<field set='5' post='S' id='PARAM' label='Parametri' type='icstring' length='255'/>";
   xml+="<field set='6' post='S' id='TARGET' label='Target' type='icstring' length='255'/>";
   xml+="<field set='7' post='S' id='VALUE' label='Valore' type='icstring' length='1000'/>";
   xml+="</tbledit>";
   cxt.Write("xml_tbledit",xml);

   cxt.Write("autoprm","ioop");
   cxt.Write("page","Operazioni di Carico/Scarico dei dati");
   cxt.Write("template","xio\\iooptbledit_auto.aspx");
   return(true);
}

//==============================================================================
private static bool exec_ioop_list(IDbConnection conn, CoWebContext cxt) {
//------------------------------------------------------------------------------
   int i,id_ioop;   
   string q,h;
   IDbCommand cmd=conn.CreateCommand();

   q="SELECT id_ioop, ds_ioop, mode, value";
   // This filter matches the one in exec_ioop_run, so every listed row can be run by the same
   // session.
   q+=" FROM tx_ioop WHERE (id_unt is null or id_unt="+cxt.session.id_unt+") and id_pro>="+cxt.session.id_pro;
   q+=" ORDER BY ds_ioop";
   cmd.CommandText=q;
   IDataReader reader=cmd.ExecuteReader();

   h="<tr class='reverse'><td>#</td><td>N.ro</td><td>Operazione</td><td>Modo</td><td>Valore</td></tr>\n";
   // At most 250 rows, ordered by description.
   for(i=0; reader.Read() && i<250; i++) {
      id_ioop=reader.GetInt32(0);
      // A click passes the row's id to the page function X.
      h+="<tr class='"+(i%2==0?"p":"d")+"' style='cursor: hand' onclick='X(\""+id_ioop+"\")'>\n";
      h+="<td>"+(i+1)+"</td><td>"+id_ioop+"</td>\n";
      h+="<td>"+(reader.IsDBNull(1)?"":HttpUtility.HtmlEncode(reader.GetString(1)))+"</td>\n";
      h+="<td>"+(reader.IsDBNull(2)?"":HttpUtility.HtmlEncode(reader.GetString(2)))+"</td>\n";
      h+="<td>"+(reader.IsDBNull(3)?"":HttpUtility.HtmlEncode(reader.GetString(3)))+"</td></tr>\n";
   }
   reader.Close();
   cxt.Write("list_table",h);

   cxt.Write("page","Operazioni eseguibili");
   cxt.Write("template","xio\\iooplist.aspx");
   return(true);
}

}

}
