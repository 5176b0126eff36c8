/*
 * Handles the "edit" and "save" operations for fascicoli (td_fas records), which group documents
 * for one anagrafica within a unit. Exec routes the operation to exec_edit, which loads an
 * existing record or prepares defaults for a new one and fills the page template. exec_save
 * inserts, updates, annuls or deletes a record, then calls exec_edit so the saved state is shown
 * again. appFasGetDocs builds the XML document list used by the edit page. appFasSearch builds a
 * separate HTML results table from filter criteria.
 */
using System;
using System.Data;
using System.Web;

namespace IxroVio {

  public class CoAppFas {

    public CoAppFas() {
    }

    /// <summary>
    /// Any operation other than "edit" or "save" sets an error message naming the operation and its
    /// id, and returns false.
    /// </summary>
    public static Boolean Exec(IDbConnection conn, CoWebContext cxt) {
      switch(cxt.prm) {
        case "edit" : return exec_edit(conn, cxt);
        case "save" : return exec_save(conn, cxt);
      }
      cxt.errormsg = "L'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)+" ["+cxt.oid+"] non e' implementata nel modulo FAS di questo sistema !";
      return false;
    }

    /// <summary>
    /// Returns an XML list of the documents linked to the fascicolo through td_docfas, newest
    /// first. An id_fas of zero or less skips the query and returns an empty list.
    /// </summary>
    public static String appFasGetDocs(IDbConnection conn, CoWebContext cxt, int id_fas) {
      String s,xml = "<docs>\n";
      IDbCommand cmd = conn.CreateCommand();
      IDataReader rdr;
    
      if (id_fas > 0) {
        s  = "SELECT d.id_doc, d.dt_doc, d.fl_stato, t.ds_tpdoc, d.ds_doc";
        s += " FROM td_fas f, td_docfas df, td_doc d, ts_unt u, td_tpdoc t";
        s += " WHERE f.id_fas="+id_fas;
        s += " and f.id_fas=df.id_fas and df.id_doc=d.id_doc and f.id_unt=u.id_unt and d.id_tpdoc=t.id_tpdoc";
        s += " ORDER BY d.dt_doc DESC";
        cmd.CommandText = s;
        rdr  = cmd.ExecuteReader();
        // At most 100 documents are emitted; any further rows are left unread before the reader is
        // closed.
        for(int i=0; (i<100) && rdr.Read(); i++) {
          xml += "<doc id='"+rdr.GetInt32(0)+"' dt='"+rdr.GetDateTime(1).ToString("dd/MM/yyyy")+"'";
          xml += " state='"+(rdr.IsDBNull(2)?"":rdr.GetString(2))+"'>";
          // The element text is the document's own description, or the document type's description
          // when that is null, HTML-encoded in either case.
          xml += HttpUtility.HtmlEncode(rdr.IsDBNull(4)?rdr.GetString(3):rdr.GetString(4)) + "</doc>\n";
        }
        rdr.Close();
      }
      xml  += "</docs>\n";
      return xml;
    }

    /// <summary>
    /// Builds an HTML table of non-annulled fascicoli, newest start first, capped at 100 rows.
    /// Criterio 1 keeps open records (no end date), 2 keeps records with no documents, 3 keeps
    /// closed records; other values add no such filter.
    /// </summary>
    public static String appFasSearch(IDbConnection conn, CoWebContext cxt, int id_unt, int id_ana, int criterio, string dt_inizio, string dt_fine) {
      String s,xml;
      IDbCommand cmd = conn.CreateCommand();
    
      s  = "SELECT td_fas.id_fas, td_fas.ds_fas, td_fas.dt_inizio, td_fas.dt_fine, td_fas.id_ana, ta_ana.cognome, ta_ana.nome";
      s += " FROM ta_ana, td_fas";
      // For criterio 2 on MYSQL the join and the IS NULL test below select fascicoli with no
      // matching document row; other databases use a NOT EXISTS subquery instead.
      if ((criterio == 2) && (cxt.dbType == "MYSQL"))
        s += " LEFT JOIN td_docfas ON td_fas.id_fas=td_docfas.id_fas";
      s += " WHERE td_fas.id_ana=ta_ana.id_ana";
      if (criterio == 1) s += " and td_fas.dt_fine is null";
      if (criterio == 2)
         if (cxt.dbType == "MYSQL") s += " and td_docfas.id_fas IS NULL";
         else s += " and NOT EXISTS (select td_docfas.id_fas from td_docfas where td_docfas.id_fas=td_fas.id_fas)";
      if (criterio == 3) s += " and td_fas.dt_fine is not null";
      s += " and (td_fas.fl_stato is null or td_fas.fl_stato<>'A')";
      if (id_ana > 0) s += " and td_fas.id_ana=" + id_ana;
      if (id_unt > 0) s += " and td_fas.id_unt=" + id_unt;
      // A date bound is applied only when its string is exactly 10 characters. Its column is
      // dt_fine for criterio 3, dt_reg for criterio 4 and dt_inizio otherwise. Parameters are
      // added in the same order as the positional '?' markers.
      if (dt_inizio.Length==10) {
        s += " and td_fas.dt_"+((criterio==3)?"fine":(criterio==4)?"reg":"inizio")+">=?";
        CoDb.AddParamDate(cxt,cmd,"?",DateTime.Parse(dt_inizio).Date);
      }
      if (dt_fine.Length==10) {
        s += " and td_fas.dt_"+((criterio==3)?"fine":(criterio==4)?"reg":"inizio")+"<=?";
        // One day is added to the upper bound, so an end date of day D compares against midnight
        // of D+1. A record timed 18:00 on D still passes the <= test.
        CoDb.AddParamDate(cxt,cmd,"?",DateTime.Parse(dt_fine).Date.AddDays(1));
      }

      s += " order by td_fas.dt_inizio DESC";
      xml = "<table border='1' width='90%' align='center' cellspacing='0'>\n";
      cmd.CommandText = s;
      IDataReader rdr  = cmd.ExecuteReader();
      for(int i=0; (i<100) && rdr.Read(); i++) {
        // The header row is written only with the first result, so an empty search returns a table
        // with no rows at all.
        if (i==0) xml += "<thead class='reverse'><TH>Fascicolo</TH><TH>Inizio</TH><TH>Fine</TH><TH>Paziente</TH></thead>\n";
        xml += "<tr class='"+((i%2==0)?"p":"d")+"'>\n";
        xml += "<td><a title='dettaglio fascicolo' href='javascript:lfFas("+rdr.GetInt32(0)+")'>";
        xml += (rdr.IsDBNull(1)?"senza nome":HttpUtility.HtmlEncode(rdr.GetString(1))) + "</a></td>\n";
        xml += "<td>"+(rdr.IsDBNull(2)?"":rdr.GetDateTime(2).ToString("ddd dd/MM/yyyy-HH:mm"))+"</td>\n";
        xml += "<td>"+(rdr.IsDBNull(3)?"":rdr.GetDateTime(3).ToString("ddd dd/MM/yyyy-HH:mm"))+"</td>\n";
        xml += "<td><a title='dettaglio anagrafica' href='#' onclick= 'lfAna("+rdr.GetInt32(4)+")'>";
        xml += (rdr.IsDBNull(5)?"":HttpUtility.HtmlEncode(rdr.GetString(5))) + " " + (rdr.IsDBNull(6)?"":HttpUtility.HtmlEncode(rdr.GetString(6))) + "</a></td>\n</tr>\n";
      }
      rdr.Close();
      xml += "</table>\n";
      return xml;
    }

    // EDIT ---------------------------------------------------------------------
    public static Boolean exec_edit(IDbConnection conn, CoWebContext cxt) {
      // Fills the edit page for an existing fascicolo (id_fas > 0) or for a new one for the given
      // anagrafica. The page fields are written to the context, along with the fas\fasedit.aspx
      // template.
      int    id_unt,id_fas,id_ana,id_ute;
      string q,ds_fas,nota;
      IDbCommand cmd;
      IDataReader rdr;
      // DateTime.MinValue marks a date as absent; such dates are not written to the page below.
      DateTime dt_reg = DateTime.MinValue;
      DateTime dt_inizio = DateTime.MinValue;
      DateTime dt_fine = DateTime.MinValue;

      id_fas = cxt.ReadNumber("id_fas");
      id_ana = cxt.ReadNumber("id_ana");
    
      id_ute = Convert.ToInt32(cxt.uid);
      id_unt = cxt.session.id_unt;
      // For an existing record the stored unit, anagrafica and user replace the session and
      // request values read above.
      if (id_fas>0) {
        q = "SELECT ds_fas,id_unt,id_ana,dt_inizio,dt_fine,dt_reg,id_ute,nota";
        q += " FROM td_fas WHERE id_fas="+id_fas;
        cmd = conn.CreateCommand();
        cmd.CommandText = q;
        rdr  = cmd.ExecuteReader();
        if (!rdr.Read()) {
          rdr.Close();
          cxt.ErrorDefault("Fascicolo inesistente!");
          return false;
        }
        ds_fas = rdr.IsDBNull(0)?"":rdr.GetString(0);
        id_unt = rdr.IsDBNull(1)?0:rdr.GetInt32(1);
        id_ana = rdr.IsDBNull(2)?0:rdr.GetInt32(2);
        if (!rdr.IsDBNull(3)) dt_inizio = rdr.GetDateTime(3);
        if (!rdr.IsDBNull(4)) dt_fine = rdr.GetDateTime(4);
        if (!rdr.IsDBNull(5)) dt_reg = rdr.GetDateTime(5);
        id_ute = rdr.IsDBNull(6)?0:rdr.GetInt32(6);
        nota = rdr.IsDBNull(7)?"":rdr.GetString(7);
        rdr.Close();
      } else {
        if (id_ana<=0) {
          cxt.ErrorDefault("Anagrafica non specificata!");
          return false;
        }
        // A new record gets the start and registration dates set to now and a default name
        // numbered after the existing fascicoli of this anagrafica in this unit. With 2 existing
        // ones the name ends in "N.ro 3".
        dt_inizio = dt_reg = DateTime.Now;
        int n = CoDb.GetANumber(conn,"SELECT count(*) FROM td_fas WHERE id_ana="+id_ana+" and id_unt="+id_unt);
        ds_fas = "Fascicolo " + CoDb.Id2Ds(conn,"unt",id_unt,cxt.dbType) + " N.ro " + (n+1); 
        nota = String.Empty;
        cxt.session.id_ana = id_ana;
      }
      cxt.Write("id_fas",id_fas);
      cxt.Write("ds_fas",HttpUtility.HtmlEncode(ds_fas));
      cxt.Write("id_ana",id_ana);
      cxt.Write("nota",HttpUtility.HtmlEncode(nota));
      if (dt_inizio>DateTime.MinValue) cxt.Write("dt_inizio",dt_inizio.ToString("dd/MM/yyyy"));
      if (dt_fine>DateTime.MinValue) cxt.Write("dt_fine",dt_fine.ToString("dd/MM/yyyy"));
      if (dt_reg>DateTime.MinValue) cxt.Write("dt_reg",dt_reg.ToString("dd/MM/yyyy-HH:mm"));
      cxt.Write("ds_ana",CoDb.Id2Ds(conn,"ana",id_ana,cxt.dbType));
      cxt.Write("ds_unt",CoDb.Id2Ds(conn,"unt",id_unt,cxt.dbType));
      cxt.Write("ds_ute",CoDb.Id2Ds(conn,"ute",id_ute,cxt.dbType));
      // For a new record id_fas is 0 here, so the document list is empty.
      cxt.Write("xml_docs",appFasGetDocs(conn,cxt,id_fas));
      cxt.Write("page","Contenuto del fascicolo");
      cxt.Write("template","fas\\fasedit.aspx");
      return true;
    }
    // SAVE ---------------------------------------------------------------------
    private static Boolean exec_save(IDbConnection conn, CoWebContext cxt) {
      Int32    cnt;
      IDbCommand cmd;
      String   q,p,s;
      // cmd_delete selects the action: 0 inserts a new record, 1 requests deletion of an existing
      // one, 2 updates it.
      int      cmd_delete=-1;
      int      id_ute = Convert.ToInt32(cxt.uid);
      int      id_unt = cxt.session.id_unt;
      int      id_fas = cxt.ReadNumber("id_fas");
      int      id_ana = cxt.ReadNumber("id_ana");
      string 			dt_inizio = String.Empty;
      string 			dt_fine = String.Empty;
      string 			ds_fas = String.Empty;
      string			nota = String.Empty;
      
      if (id_fas>0) {
        if (cxt.ReadNumber("cmd_delete")==1) cmd_delete=1; else cmd_delete=2;
        q = "SELECT id_unt FROM td_fas WHERE id_fas="+id_fas;
        // The query returns the record's unit id, so 0 is treated as a missing record and any
        // other value must match the session unit.
        cnt = CoDb.GetANumber(conn,q);
        if (cnt==0) {
          cxt.ErrorDefault("Fascicolo inesistente!");
          return false;
        }
        if (cnt!=id_unt) {
          cxt.ErrorDefault("Questo fascicolo non può essere modificato in questo contesto!");
          return false;
        }
        // Deletion is refused when the user's profile number is above 2.
        if (cmd_delete==1 && cxt.session.id_pro>2) {
          cxt.ErrorDefault("Un fascicolo puo' essere cancellato solo da un superutente!");
          return false;
        }
      } else {
        cmd_delete=0;
        if (id_ana==0) {
          cxt.ErrorDefault("Anagrafica non specificata!");
          return false;
        }
        // The new id is taken from the current maximum and written to the context before the
        // insert runs.
        id_fas = CoDb.NewId(conn,"SELECT max(id_fas) FROM td_fas");
        cxt.Write("id_fas",id_fas);
      }
      // A fascicolo with no linked documents is removed outright and the anagrafica card is shown.
      // One with documents is only marked 'A' (annulled), or left as is if it already is.
      if (cmd_delete==1) {
        cnt = CoDb.GetANumber(conn,"SELECT count(*) FROM td_docfas WHERE id_fas="+id_fas);
        if (cnt == 0) {
          cmd = conn.CreateCommand();
          cmd.CommandText = "DELETE FROM td_fas WHERE id_fas="+id_fas;
          cmd.ExecuteNonQuery();
          cxt.Write("appmessage","Il fascicolo è stato eliminato!");
          return CoAppAna.exec_card(conn, cxt);
        }
        string fl_stato = CoDb.GetAString(conn,"SELECT fl_stato FROM td_fas WHERE id_fas="+id_fas);
        if (fl_stato != "A") {
          if (cxt.session.id_pro >= 3) {
            cxt.ErrorDefault("Profilo utente non autorizzato alla cancellazione del fascicolo!");
            return false;
          }
          cmd = conn.CreateCommand();
          cmd.CommandText = "UPDATE td_fas SET fl_stato='A' WHERE id_fas="+id_fas;
          cmd.ExecuteNonQuery();
          cxt.Write("appmessage","Il fascicolo e' stato annullato!");
        } else
          cxt.Write("appmessage","Il fascicolo contiene "+cnt+" documenti che ne impediscono l'eliminazione!");
      } else {
		    // This condition covers only the start-date read, so an update never changes
		    // dt_inizio. The other fields are read for both inserts and updates.
		    if (cmd_delete==0)
        if ((s=cxt.Read("dt_inizio")).Length==10) dt_inizio = s;
        if ((s=cxt.Read("dt_fine")).Length==10) dt_fine = s;
        if ((s=cxt.Read("ds_fas")).Length>0) ds_fas = s;
        if ((s=cxt.Read("nota")).Length>0) nota = s;

        cmd = conn.CreateCommand();
        if (cmd_delete == 0) {
          // Column names and '?' markers are built side by side, and each parameter is added at
          // the moment its marker is appended, keeping them in the same order. ds_fas is always
          // bound, even when empty.
          q = "INSERT INTO td_fas (id_fas,ds_fas,id_unt,id_ana,id_ute";
          p = " VALUES ("+id_fas+",?,"+id_unt+","+id_ana+","+id_ute;
          CoDb.AddParam(cmd,"?",ds_fas);
          if (dt_inizio.Length==10) {
            q += ",dt_inizio";
            p += ",?";
            CoDb.AddParamDate(cxt,cmd,"?",dt_inizio);
          }
          if (dt_fine.Length==10) {
            q += ",dt_fine";
            p += ",?";
            CoDb.AddParamDate(cxt,cmd,"?",dt_fine);
          }
          if (nota.Length>0) {
            q += ",nota";
            p += ",?";
            CoDb.AddParam(cmd,"?",nota);
          }
          q += ",dt_reg";
          p += ",?";
          CoDb.AddParamDate(cxt,cmd,"?",DateTime.Now);
          q += ")"+p+")";
        } else {
          // On update the record is attributed to the current user. An empty name or note clears
          // the column to null, while an absent end date leaves the stored one unchanged.
          q = "UPDATE td_fas SET id_ute="+id_ute;
          if (dt_fine.Length==10) {
            q += ",dt_fine=?";
            CoDb.AddParamDate(cxt,cmd,"?",dt_fine);
          }
          if (ds_fas.Length > 0) {
            q += ",ds_fas=?";
            CoDb.AddParam(cmd,"?",ds_fas);
          } else
            q += ",ds_fas=null";
          if (nota.Length > 0) {
            q += ",nota=?";
            CoDb.AddParam(cmd,"?",nota);
          } else
            q += ",nota=null";
          q += ",dt_reg=?";
          CoDb.AddParamDate(cxt,cmd,"?",DateTime.Now);
          q += " WHERE id_fas="+id_fas;
        }
        cmd.CommandText = q;
        cmd.ExecuteNonQuery();
        cxt.Write("appmessage","Registrazione correttamente effettuata!");
      }
      // After a successful insert or update, or an annulment, the edit page is rebuilt to show the
      // result.
      return exec_edit(conn,cxt);
    }
  }
}
