/*
 * Serves the information-service requests by operation id: each handler reads request values from
 * the CoWebContext, queries the database over the given connection, and writes its results back
 * into the context along with the "page" title and the "template" path used to render them. The
 * home handler fills option lists for units and activity types and builds the chain of parent unit
 * names. The list handler builds an XML of services grouped by unit, resource and activity. The
 * detail handler builds an XML for one service with its price and conditioners. The handlers share
 * nothing but the connection and the context, and they return false on failure.
 */
namespace IxroVio {

  using System;
  using System.Data;
  using System.Web;

  //--------------------
  // INFORMAZIONI SERVIZI
  //--------------------
  public class CoAppInfo
  {
    public CoAppInfo() {}

    /// <summary>
    /// Routes on cxt.oid: 400 goes to home, 401 to the service list and 402 to one service's
    /// detail. Any other id sets errormsg to text naming the operation's description and number,
    /// and returns false.
    /// </summary>
    public static bool Exec (IDbConnection conn, CoWebContext cxt) {
      switch (cxt.oid) {
       case 400: {
        // home
        return exec_home (conn, cxt);
       }
       case 401: {
        // erbs
        return exec_erbs (conn, cxt);
       }
       case 402: {
        // erb
        return exec_erb (conn, cxt);
       }
       default: {
        cxt.errormsg = "L'operazione " + CoDb.Id2Ds (conn, "op", cxt.oid, cxt.dbType) + " [" + cxt.oid +
         "] non e' implementata nel modulo INFO di questo sistema !";
        return false;
       }
      }
    }

    /// <summary>
    /// Chooses which level of the unit tree to list. A unit that has children lists those children,
    /// with the unit itself as parent. A unit with no children lists its siblings through its
    /// parent: for unit 7 with parent 3, the units with id_ger=3 are listed and id_untger becomes
    /// 3. With no unit, the top-level units are listed.
    /// </summary>
    private static bool exec_home (IDbConnection conn, CoWebContext cxt) {
      // home
      string sql;
      string list;
      // id UNIT
      int id_unt = cxt.ReadNumber ("id_unt");
      // Parent whose children fill the unit list; it is written to the page, and exec_erbs reads a
      // value under the same name.
      int id_untger;
      // id ATTIVITA'
      int id_att = cxt.ReadNumber ("id_att");
      // tipo ATTIVITA'
      int id_tpatt = cxt.ReadNumber ("id_tpatt");
      //
      if (id_unt > 0) {
        sql = "SELECT COUNT(*) FROM ts_unt WHERE id_ger=" + id_unt;
        if (CoDb.GetANumber (conn, sql) > 0) {  // ci sono UNITA' di sottolivello
         // visualizza le unita' che appaiono di sottolivello
         id_untger = id_unt;
         sql = "SELECT id_unt, ds_unt FROM ts_unt WHERE id_ger=" + id_untger + " ORDER BY 2";
        } else {  // e' un'unita' elementare
         // visualizza le ALTRE UNITA' di questo livello
         sql = "SELECT id_ger FROM ts_unt WHERE id_unt=" + id_unt;
         id_untger = CoDb.GetANumber (conn, sql);
         sql = "SELECT id_unt, ds_unt FROM ts_unt WHERE id_ger=" + id_untger + " ORDER BY 2";
        }
      } else {  // default
        id_untger = 0;
        sql = "SELECT id_unt, ds_unt FROM ts_unt WHERE id_ger=0 OR id_ger IS NULL ORDER BY 2";
      }
      list = CoDb.MakeOptionList (conn, sql, id_unt, false);
      cxt.Write ("untlist", list);
      cxt.Write ("id_untger", id_untger);
      string ds_untger = "";
      // Climbs from id_untger to the root, putting each description in front so the root comes
      // first, each followed by "<br/>". For the chain 3 → 1 → 0 this gives ds(1)<br/>ds(3)<br/>.
      // The loop stops once the parent id read back is not positive.
      while (id_untger > 0) {
        ds_untger = CoDb.Id2Ds (conn, "unt", id_untger, cxt.dbType) + "<br/>" + ds_untger;
        // trova id del suo genitore, ripetendo
        sql = "SELECT id_ger FROM ts_unt WHERE id_unt=" + id_untger;
        id_untger = CoDb.GetANumber (conn, sql);
      }
      // visualizza l'albero delle unita'
      cxt.Write ("ds_untger", ds_untger);
      // lista dei TIPI ATTIVITA'
      sql = "SELECT id_tpatt, ds_tpatt FROM tp_tpatt ORDER BY 2";
      list = CoDb.MakeOptionList (conn, sql, id_tpatt, false);
      cxt.Write ("tpattlist", list);
      // id ATTIVITA', ds_att
      cxt.Write ("id_att", id_att);
      // With no activity chosen, writes an empty description instead of looking up id 0.
      cxt.Write ("ds_att", id_att > 0 ? CoDb.Id2Ds (conn, "att", id_att, cxt.dbType) : "");
      // carica la pagina
      cxt.Write ("page", "Informazioni sui Servizi");
      cxt.Write ("template", "info\\home.aspx");
      return true;
    }

    /// <summary>
    /// Climbs from unt one level per query through id_ger and returns true as soon as a parent
    /// equals ger. For the chain 9 → 5 → 2 → 0 with ger 2, it returns true on the second query. unt
    /// itself is never compared with ger, and the result is false once the climb reaches a
    /// non-positive id.
    /// </summary>
    private static bool isParent (IDbConnection conn, int unt, int ger) {
      // controlla che ger sia ger di unt a qualsiasi livello !
      string sql = "SELECT id_ger FROM ts_unt WHERE id_unt=";
      int unit, curunit;
      unit = curunit = unt;
      while (unit > 0) {
        unit = CoDb.GetANumber (conn, sql + curunit);
        if (unit == ger) return true;
        curunit = unit;
      }
      return false;
    }

	  private static string getLis(IDbConnection conn, int ris, string tpctr) {
		  string lis = string.Empty, sql;
		  // Takes the price-list tag of the most recent condition that has already started for
		  // this resource and conditioner type. Doubling quotes keeps tpctr inside the SQL string
		  // literal. An empty string is returned when there is no row or the tag is NULL.
		  sql = "SELECT tg_lis FROM tp_cnd WHERE id_ris=" + ris + " and tg_tpctr='" + tpctr.Replace("'", "''") + "' and dt_inizio<=Now() ORDER BY dt_inizio DESC";
		  IDbCommand cmd = conn.CreateCommand();
		  cmd.CommandText = sql;
		  IDataReader rdr = cmd.ExecuteReader();
		  if (rdr.Read() && !rdr.IsDBNull(0))
			  lis = rdr.GetString(0);
		  rdr.Close();
		  return lis;
	  }

    private static bool exec_erbs (IDbConnection conn, CoWebContext cxt) {
      // erbs
      string xml;
      string sql;
      int id_unt, id_untger, id_att, id_tpatt;
      IDbCommand cmd = conn.CreateCommand ();
      id_unt = cxt.ReadNumber ("id_unt");
      id_untger = cxt.ReadNumber ("id_untger");
      id_att = cxt.ReadNumber ("id_att");
      id_tpatt = cxt.ReadNumber ("id_tpatt");
      // richiede ERBS
      // query SQL
		  sql = "SELECT u.id_ger, e.id_erb, e.id_att, e.tg_tpctr, e.id_unt, u.ds_unt, e.id_ris, r.ds_ris, e.attesa, a.ds_att";
		  sql += " FROM tp_erb e, ts_unt u, ts_ris r, tp_att a";
		  sql += " WHERE e.id_unt=u.id_unt and e.id_ris=r.id_ris and e.id_att=a.id_att";
      // A zero value means no filter. The parent filter applies only when no single unit was
      // given, so id_unt takes precedence over id_untger.
      if (id_unt > 0)
        sql += " and e.id_unt=" + id_unt;
      if (id_unt == 0 && id_untger > 0)
        sql += " and u.id_ger=" + id_untger;
      if (id_att > 0)
        sql += " and e.id_att=" + id_att;
      if (id_tpatt > 0)
        sql += " and a.id_tpatt=" + id_tpatt;
      // Sorting by unit, resource and activity places rows of the same combination next to each
      // other, which the grouping loop depends on.
      sql += " ORDER BY e.id_unt, e.id_ris, e.id_att, e.tg_tpctr";
		  int i, curunt = 0, curris = 0, curatt = 0;
      cmd.CommandText = sql;
      IDataReader rdr = cmd.ExecuteReader ();
      xml = "<erbs>";
      // legge i dati
      for (i = 0; i < 50 && rdr.Read (); i++) {
			  int gerid = rdr.IsDBNull (0) ? 0 : rdr.GetInt32 (0);
			  int erbid = rdr.IsDBNull (1) ? 0 : rdr.GetInt32 (1);
        int attid = rdr.IsDBNull (2) ? 0 : rdr.GetInt32 (2);
        String tpctr = rdr.IsDBNull (3) ? "" : rdr.GetString (3);
        int untid = rdr.IsDBNull (4) ? 0 : rdr.GetInt32 (4);
			  string dsunt = rdr.IsDBNull (5) ? string.Empty : rdr.GetString (5);
			  int risid = rdr.IsDBNull (6) ? 0 : rdr.GetInt32 (6);
			  string dsris = rdr.IsDBNull (7) ? string.Empty : rdr.GetString (7);
        int waiting = rdr.IsDBNull (8) ? 0 : rdr.GetInt32 (8);
			  string dsatt = rdr.IsDBNull (9) ? string.Empty : rdr.GetString (9);
        // A row with the same unit, resource and activity as the previous one adds another
        // conditioner type and its waiting value to the open group. Otherwise the previous group
        // is closed (except on the first row) and a new erb opens, carrying the erb id of its
        // first row.
        if (untid == curunt && risid == curris && attid == curatt) {
          xml += "<tpctr tg='" + tpctr + "' wt='" + waiting + "'/>";
        } else {
          if (i > 0) xml += "</tpctrs></erb>";
          curunt = untid; curris = risid; curatt = attid;
          xml += "<erb id='" + erbid + "'>";
				  xml += "<unt id='" + untid + "'>" + HttpUtility.HtmlEncode(dsunt) + "</unt>";
				  xml += "<ris id='" + risid + "'>" + HttpUtility.HtmlEncode(dsris) + "</ris>";
				  xml += "<att id='" + attid + "'>" + HttpUtility.HtmlEncode(dsatt) + "</att>";
          xml += "<tpctrs><tpctr tg='" + tpctr + "' wt='" + waiting + "'/>";
        }
      }
      // chiude il DataReader
	    if (i > 0) xml += "</tpctrs></erb>";
      else cxt.Write("warning", "Nessun servizio corrisponde alle caratteristiche richieste!");
      xml += "</erbs>";
      rdr.Close ();
      // visualizza la pagina
      cxt.Write ("xml_erbs", xml);
      cxt.Write ("page", "Servizi Erogabili");
      cxt.Write ("template", "info\\erbs.aspx");
      return true; // ok
    }

    /// <summary>
    /// Returns false with no message when id_erb is absent or zero, and calls ErrorDefault when no
    /// matching service row exists. Otherwise it reads the service row, then its price through
    /// getLis and tp_lis, then up to 50 conditioners of the service's type.
    /// </summary>
    private static bool exec_erb (IDbConnection conn, CoWebContext cxt) {
      // erb
      string xml;
      string sql;
      // id ERB
      int id_erb = cxt.ReadNumber ("id_erb");
      // testa i dati
      if (id_erb == 0) {
        // errore
        return false;
      }
      IDbCommand cmd = conn.CreateCommand ();
      // legge dati
      sql = "SELECT e.id_erb, e.id_att, a.ds_att, e.tg_tpctr, e.id_unt, u.ds_unt, e.id_ris, r.ds_ris";
      sql += " FROM tp_erb e, ts_unt u, ts_ris r, tp_att a";
      sql += " WHERE e.id_erb=" + id_erb + " and e.id_unt=u.id_unt and e.id_ris=r.id_ris and e.id_att=a.id_att";
      cmd.CommandText = sql;
      IDataReader rdr = cmd.ExecuteReader ();
      if (!rdr.Read()) {
        rdr.Close ();
        cxt.ErrorDefault ("ERB non trovata!");
        return false;
      }
      int erbid = rdr.IsDBNull (0) ? 0 : rdr.GetInt32 (0);
      int attid = rdr.IsDBNull (1) ? 0 : rdr.GetInt32 (1);
      string dsatt = rdr.IsDBNull (2) ? "" : rdr.GetString (2);
      string tpctr = rdr.IsDBNull (3) ? "" : rdr.GetString (3);
      int untid = rdr.IsDBNull (4) ? 0 : rdr.GetInt32 (4);
      string dsunt = rdr.IsDBNull (5) ? "" : rdr.GetString (5);
      int risid = rdr.IsDBNull (6) ? 0 : rdr.GetInt32 (6);
      string dsris = rdr.IsDBNull (7) ? "" : rdr.GetString (7);
      xml = "<erb id='" + erbid + "'>";
      xml += "<unt id='" + untid + "'>" + HttpUtility.HtmlEncode(dsunt) + "</unt>";
      xml += "<ris id='" + risid + "'>" + HttpUtility.HtmlEncode(dsris) + "</ris>";
      xml += "<att id='" + attid + "'>" + HttpUtility.HtmlEncode(dsatt) + "</att>";
      rdr.Close ();
      // legge la lista cond. e prezzo del mese
      double prz;
      double qta;
		  // The price list is chosen from the resource and conditioner type read above, so this
		  // must follow the first query.
		  string lis = getLis(conn, risid, tpctr);
      sql = "SELECT valore, quota FROM tp_lis WHERE tg_lis='" + lis.Replace ("'", "''") + "' and id_att=" + attid;
      cmd.CommandText = sql;
      rdr = cmd.ExecuteReader ();
      // Price and quota stay 0.0 when no price-list row matches the tag and activity.
      prz = qta = 0.0;
      if (rdr.Read ()) {
        prz = rdr.IsDBNull (0) ? 0.0 : rdr.GetDouble (0);
        qta = rdr.IsDBNull (1) ? 0.0 : rdr.GetDouble (1);
      }
      rdr.Close ();
      // legge i condizionatori
      sql = "SELECT id_ctr, ds_ctr, mt_ctr FROM tp_ctr WHERE tg_tpctr='" + tpctr.Replace ("'", "''") + "' ORDER BY id_ctr";
      cmd.CommandText = sql;
      rdr = cmd.ExecuteReader ();
      xml += "<ctrs>";
      int i;
      for (i = 0; i < 50 && rdr.Read (); i++) {
        int ctrid = rdr.IsDBNull (0) ? 0 : rdr.GetInt32 (0);
        string dsctr = rdr.IsDBNull (1) ? "" : rdr.GetString (1);
        string mtctr = rdr.IsDBNull (2) ? "" : rdr.GetString (2);
        // Every conditioner carries the same price/quota pair: prz 12.5 and qta 2 give
        // prz='12.5/2', with the doubles formatted in the current culture.
        xml += "<ctr id='" + ctrid + "' prz='" + prz + "/" + qta + "'>" + HttpUtility.HtmlEncode(dsctr) + "</ctr>";
      }
      xml += "</ctrs></erb>";
      // chiude il DataReader
      rdr.Close ();
      // visualizza la pagina
      cxt.Write ("xml_erb", xml);
      cxt.Write ("page", "Informazioni di dettaglio sul Servizio");
      cxt.Write ("template", "info\\erb.aspx");
      return true; // ok
    }
  }
}
