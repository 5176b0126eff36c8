/*
 * Loads, searches, creates, updates and removes the records in table tp_erz for a web page, and
 * returns results through a CoWebContext or as HTML and XML text. Exec picks exec_edit or
 * exec_save from cxt.prm. exec_save checks unit, resource and profile against the session, then
 * inserts, updates, cancels or deletes the row. Its successful paths end by calling exec_edit (or
 * CoAppAna.exec_card after a delete), so the page shows the stored state. Integer ids are joined
 * into the SQL text, while dates and notes go in as positional "?" parameters that must be added
 * in the same order as their placeholders.
 */
using System;
using System.Web;
using System.Data;

namespace IxroVio
{
	public class CoAppErz
	{
// exec
//
		public static Boolean Exec(IDbConnection conn, CoWebContext cxt)
		{
			// Any value other than "edit" or "save" sets an error message naming the operation,
			// looked up from cxt.oid through CoDb.Id2Ds, and returns false.
			switch (cxt.prm)
			{
				case "edit": return exec_edit(conn, cxt);
				case "save": return exec_save(conn, cxt);
				default:
					cxt.errormsg = "L'operazione " 
						+ CoDb.Id2Ds(conn, "op", cxt.oid, cxt.dbType) 
						+ " [" + cxt.oid 
						+ "] non e' implementata nel modulo ERZ di questo sistema !";
					return false;
			}
		}

// appErzGetDocs
//
		public static string appErzGetDocs
			(IDbConnection conn, CoWebContext cxt, int id_erz)
		{
			// Builds a <docs> fragment from the documents linked to the record through td_docerz.
			// When id_erz is 0 or less, no query runs and the result is just "<docs>\n</docs>\n",
			// as for a new record.
			IDbCommand cmd = conn.CreateCommand();
			string sq, str = "<docs>\n";

			if (id_erz > 0)
			{
				sq = "SELECT d.id_doc, d.dt_doc, d.fl_stato, t.ds_tpdoc, d.ds_doc";
				sq += " FROM tp_erz e, td_docerz de, td_doc d, ts_unt u, td_tpdoc t";
				sq += " WHERE e.id_erz=" + id_erz;
				sq += " and e.id_erz=de.id_erz and de.id_doc=d.id_doc and e.id_unt=u.id_unt and d.id_tpdoc=t.id_tpdoc";
				cmd.CommandText = sq;
				IDataReader reader = cmd.ExecuteReader();
				// At most 50 documents are emitted. The query has no ORDER BY, so they come in
				// whatever order the database returns.
				for (Int32 i = 0; i < 50 && reader.Read(); i++)
				{
					str += "<doc id='" + reader.GetInt32(0)
						+ "' dt='" + reader.GetDateTime(1).ToString("dd/MM/yyyy")
						+ "'";
					// A null fl_stato gives an empty state attribute.
					str += " state='" + (reader.IsDBNull(2) ? "" : reader.GetString(2)) + "'>";
					// The element text is ds_doc, or the document type description ds_tpdoc when
					// ds_doc is null, HTML-encoded in both cases.
					str += HttpUtility.HtmlEncode(reader.IsDBNull(4) ? reader.GetString(3) : reader.GetString(4)) + "</doc>\n";
				}
				reader.Close();
			}
			str += "</docs>\n";

			return str;
		}

// appErzSearch
//
		public static string appErzSearch(IDbConnection conn, CoWebContext cxt
			, Int32 id_unt, Int32 id_ris, Int32 id_ana, Int32 id_ctr, Int32 id_att
			, Int32 criterio, string dt_inizio, string dt_fine)
		{
			string sq, str;
			IDbCommand cmd = conn.CreateCommand();

			// criterio selects the filter: 1 keeps open rows (no dt_fine), 2 keeps rows with no
			// linked documents, 3 keeps closed rows, and any other value adds no extra filter.
			sq = "SELECT tp_erz.id_erz, tp_att.ds_att, tp_erz.dt_inizio, tp_erz.dt_fine, ta_ana.id_ana, ta_ana.cognome, ta_ana.nome, tp_erz.fl_stato";
			sq += " FROM ta_ana, tp_att, tp_erz";
			// Both branches of criterio 2 select rows with no td_docerz entry. MYSQL uses a LEFT
			// JOIN with an IS NULL test, and other databases use NOT EXISTS.
			if (criterio == 2 && cxt.dbType == "MYSQL")
				sq += " LEFT JOIN td_docerz ON tp_erz.id_erz=td_docerz.id_erz";
			sq += " WHERE tp_erz.id_ana=ta_ana.id_ana and tp_erz.id_att=tp_att.id_att";
			if (criterio == 1)
				sq += " and tp_erz.dt_fine is null";
			if (criterio == 2)
				if (cxt.dbType == "MYSQL")
					sq += " and td_docerz.id_erz IS NULL";
				else
					sq += " and NOT EXISTS (select * from td_docerz where td_docerz.id_erz=tp_erz.id_erz)";
			if (criterio == 3)
				sq += " and tp_erz.dt_fine is not null";
			// Rows whose fl_stato is 'A' are left out of every search.
			sq += " and (tp_erz.fl_stato is null or tp_erz.fl_stato<>'A')";
			if (id_ana > 0)
				sq += " and tp_erz.id_ana=" + id_ana;
			if (id_unt > 0)
				sq += " and tp_erz.id_unt=" + id_unt;
			if (id_ris > 0)
				sq += " and tp_erz.id_ris=" + id_ris;
			if (id_att > 0)
				sq += " and tp_erz.id_att=" + id_att;
			if (id_ctr > 0)
				sq += " and tp_erz.id_ctr=" + id_ctr;
			// Only values of exactly 10 characters are used as dates, parsed by DateTime.Parse.
			// With criterio 3 the range applies to dt_fine instead of dt_inizio.
			if (dt_inizio.Length == 10)
			{
				sq += criterio == 3 ? " and tp_erz.dt_fine>=?" : " and tp_erz.dt_inizio>=?";
				CoDb.AddParamDate(cxt, cmd, "?", DateTime.Parse(dt_inizio).Date);
			}
			if (dt_fine.Length == 10)
			{
				sq += criterio == 3 ? " and tp_erz.dt_fine<=?" : " and tp_erz.dt_inizio<=?";
				// The end day is moved to midnight of the next day, so with <= a row at 17:45 on
				// that end day still matches.
				CoDb.AddParamDate(cxt, cmd, "?", DateTime.Parse(dt_fine).Date.AddDays(1));
			}
			sq += " order by tp_erz.dt_inizio DESC";

			str = "<table border='1' width='90%' align='center' cellspacing='0'>\n";
			cmd.CommandText = sq;
			IDataReader reader = cmd.ExecuteReader();
			Boolean annullata;
			Int32 i;
			// At most 100 rows are rendered. The header is written only with the first row, so an
			// empty result gives a table with no content. Row classes alternate "p" for even and
			// "d" for odd indexes.
			for (i = 0; i < 100 && reader.Read(); i++)
			{
				if (i == 0)
					str += "<thead class='reverse'><TH>Attività</TH><TH>Inizio</TH><TH>Fine</TH><TH>Paziente</TH></thead>\n";
				annullata = (!reader.IsDBNull(7) && reader.GetString(7) == "A");
				str += "<tr class='" + (annullata?"x":(((i%2==0)?"p":"d"))) + "'>\n";
				// The client functions lfErz and lfAna receive the record id and the person id.
				str += "<td><a title='dettaglio erogazione' href='javascript:lfErz("
					+ reader.GetInt32(0) + ")'>";
				str += HttpUtility.HtmlEncode(reader.GetString(1)) + "</a></td>\n";
				str += "<td>" + (reader.IsDBNull(2)?"":reader.GetDateTime(2).ToString("dd/MM/yyyy-HH:mm")) + "</td>\n";
				str += "<td>" + (reader.IsDBNull(3)?"":reader.GetDateTime(3).ToString("dd/MM/yyyy-HH:mm")) + "</td>\n";
				str += "<td><a title='dettaglio anagrafica' href='#' onclick='lfAna("
					+ reader.GetInt32(4) + ")'>";
				str += (reader.IsDBNull(5)?"":HttpUtility.HtmlEncode(reader.GetString(5))) + " " + (reader.IsDBNull(6)?"":HttpUtility.HtmlEncode(reader.GetString(6)));
				str += "</a></td>\n</tr>\n";
			}
			reader.Close();
			str += "</table>\n";

			return str;
		}

//
// EDIT APPLICATIONS
//

// exec_edit
//
		public static Boolean exec_edit(IDbConnection conn, CoWebContext cxt)
		{
			Int32 i, id;
			string sq, lst;
			IDbCommand cmd;
			IDataReader reader;
			Int32 id_ute = Convert.ToInt32(cxt.uid);
			Int32 id_unt = cxt.session.id_unt;
			Int32 id_ana;
			Int32 id_ris = cxt.session.id_ris;
			Int32 id_ctt = cxt.session.id_ctt;
			Int32 id_att = cxt.session.id_att;
			Int32 id_ctr = cxt.session.id_ctr;
			Int32 id_erz = 0;
			Int32 id_doc = 0;
			DateTime dt_richiesta = new DateTime();
			DateTime dt_proposta = new DateTime();
			DateTime dt_inizio = new DateTime();
			DateTime dt_fine = new DateTime();
			DateTime dt_reg = new DateTime();
			string nota = String.Empty;

			// Without a unit in the session, the page cannot be built.
			if (id_unt == 0)
			{
				cxt.ErrorDefault("Servizio senza unita' operativa!");
				return false;
			}

			// Request values greater than 0 override the session defaults for person, ctt,
			// activity and ctr.
			id = cxt.ReadNumber("id_ana");
			id_ana = id>0?id:cxt.session.id_ana;
			id = cxt.ReadNumber("id_ctt");
			id_ctt = id>0?id:cxt.session.id_ctt;
			id = cxt.ReadNumber("id_att");
			id_att = id>0?id:cxt.session.id_att;
			id = cxt.ReadNumber("id_ctr");
			id_ctr = id>0?id:cxt.session.id_ctr;
			// For an existing record, the stored row replaces the request and session values,
			// including id_ute. The stored user, not the current one, then filters the resource
			// list further down.
			id = cxt.ReadNumber("id_erz");
			if (id > 0)
			{
				id_erz = id;
				sq = "SELECT id_unt, id_ris, id_att, id_ctr, id_ana, id_ctt";
				sq += ",dt_richiesta,dt_proposta,dt_inizio,dt_fine,dt_reg,id_ute,nota";
				sq += " FROM tp_erz WHERE id_erz=" + id_erz;
				cmd = conn.CreateCommand();
				cmd.CommandText = sq;
				reader = cmd.ExecuteReader();
				if (!reader.Read())
				{
					reader.Close();
					cxt.ErrorDefault("Erogazione inesistente!");
					return false;
				}
				id_unt = reader.GetInt32(0);
				id_ris = reader.IsDBNull(1)?0:reader.GetInt32(1);
				id_att = reader.IsDBNull(2)?0:reader.GetInt32(2);
				id_ctr = reader.IsDBNull(3)?0:reader.GetInt32(3);
				id_ana = reader.IsDBNull(4)?0:reader.GetInt32(4);
				id_ctt = reader.IsDBNull(5)?0:reader.GetInt32(5);
				if (!reader.IsDBNull(6)) dt_richiesta = reader.GetDateTime(6);
				if (!reader.IsDBNull(7)) dt_proposta = reader.GetDateTime(7);
				if (!reader.IsDBNull(8)) dt_inizio = reader.GetDateTime(8);
				if (!reader.IsDBNull(9)) dt_fine = reader.GetDateTime(9);
				if (!reader.IsDBNull(10)) dt_reg = reader.GetDateTime(10);
				id_ute = reader.IsDBNull(11)?0:reader.GetInt32(11);
				nota = reader.IsDBNull(12)?"":reader.GetString(12);
				reader.Close();
				sq = "SELECT id_doc FROM td_docerz WHERE id_erz=" + id_erz;
				// Takes one linked document id through CoDb.GetANumber, and only when it is
				// greater than 0.
				if ((i=CoDb.GetANumber(conn, sq))>0) id_doc = i;
			}
			else
			{
				// A new record shows now as its request, proposal, start and registration time,
				// and leaves dt_fine unset. The person is kept in the session so later requests
				// fall back to it.
				DateTime now = DateTime.Now;
				dt_reg = dt_inizio = dt_proposta = dt_richiesta = now;
				cxt.session.id_ana = id_ana;
			}
			cxt.Write("id_erz", id_erz);
			cxt.Write("id_doc", id_doc);
			cxt.Write("id_ana", id_ana);
			cxt.Write("id_unt", id_unt);
			cxt.Write("id_att", id_att);
			cxt.Write("id_ctt", id_ctt);
			cxt.Write("nota", HttpUtility.HtmlEncode(nota));
			// DateTime.MinValue marks a date that was never set, and such dates are not written at
			// all.
			if (dt_richiesta > DateTime.MinValue)
				cxt.Write("dt_richiesta", dt_richiesta.ToString("dd/MM/yyyy"));
			if (dt_proposta > DateTime.MinValue)
				cxt.Write("dt_proposta", dt_proposta.ToString("dd/MM/yyyy"));
			if (dt_inizio > DateTime.MinValue)
			{
				cxt.Write("dt_inizio", dt_inizio.ToString("dd/MM/yyyy"));
				cxt.Write("tm_inizio", dt_inizio.ToString("HH:mm"));
			}
			if (dt_fine > DateTime.MinValue)
			{
				cxt.Write("dt_fine", dt_fine.ToString("dd/MM/yyyy"));
				cxt.Write("tm_fine", dt_fine.ToString("HH:mm"));
			}
			if (dt_reg > DateTime.MinValue)
				cxt.Write("dt_reg", dt_reg.ToString("dd/MM/yyyy-HH:mm"));
			cxt.Write("ds_ana", CoDb.Id2Ds(conn, "ana", id_ana, cxt.dbType));
			cxt.Write("ds_unt", CoDb.Id2Ds(conn, "unt", id_unt, cxt.dbType));
			cxt.Write("ds_att", CoDb.Id2Ds(conn, "att", id_att, cxt.dbType));
			cxt.Write("ds_ute", CoDb.Id2Ds(conn, "ute", id_ute, cxt.dbType));

			// Offers the resources linked both to the unit and to the user, plus the record's
			// current id_ris through UNION, so the current value stays selectable even outside
			// that set.
			sq = "SELECT r.id_ris, r.ds_ris FROM ts_ris r, ts_untris a, ts_uteris b";
			sq += " WHERE r.id_ris=a.id_ris and a.id_unt=" + id_unt;
			sq += " and r.id_ris=b.id_ris and b.id_ute=" + id_ute;
			sq += " UNION SELECT id_ris, ds_ris FROM ts_ris WHERE id_ris=" + id_ris;
			lst = CoDb.MakeOptionList(conn, sq, id_ris, true);
			cxt.Write("ris_option_list", lst);

			sq = "SELECT id_ctr, ds_ctr FROM tp_ctr";
			lst = CoDb.MakeOptionList(conn, sq, id_ctr, false);
			cxt.Write("ctr_option_list", lst);

			cxt.Write("xml_docs", appErzGetDocs(conn, cxt, id_erz));
			cxt.Write("page", "Dettaglio Erogazione");
			cxt.Write("template", "erz\\erzedit.aspx");
			return true;
		}

// exec_save
//
		private static Boolean exec_save(IDbConnection conn, CoWebContext cxt)
		{
			Int32 i;
			string sq, val, m;
			// cmd_delete is 0 for a new insert, 1 for a delete request and 2 for an update of an
			// existing row.
			Int32 cmd_delete = -1;
			IDbCommand cmd_db;
			IDataReader reader;
			Int32 id_ute = Convert.ToInt32(cxt.uid);
			Int32 id_unt = cxt.session.id_unt;
			Int32 id_ris = cxt.session.id_ris;
			Int32 id_erz = cxt.ReadNumber("id_erz");
			Int32 id_ana = cxt.ReadNumber("id_ana");
			Int32 id_ctt = cxt.session.id_ctt;
			Int32 id_att = cxt.session.id_att;
			Int32 id_ctr = cxt.session.id_ctr;
			string dt_richiesta = String.Empty;
			string dt_proposta = String.Empty;
			string dt_inizio = String.Empty;
			string dt_fine = String.Empty;
			string tm_inizio = String.Empty;
			string tm_fine = String.Empty;
			string nota = String.Empty;
			if ((i=cxt.ReadNumber("id_att"))>0) id_att = i;
			if ((i=cxt.ReadNumber("id_ctt"))>0) id_ctt = i;
			if ((i=cxt.ReadNumber("id_ctr"))>0) id_ctr = i;

			if (id_erz > 0)
			{
				if (cxt.ReadNumber("cmd_delete") == 1) cmd_delete = 1; else cmd_delete = 2;
				sq = "SELECT id_unt, id_ris, id_ute, dt_reg, fl_stato FROM tp_erz WHERE id_erz=" + id_erz;
				cmd_db = conn.CreateCommand();
				cmd_db.CommandText = sq;
				reader = cmd_db.ExecuteReader();
				if (!reader.Read())
				{
					reader.Close();
					cxt.ErrorDefault("Erogazione inesistente!");
					return false;
				}
				i = reader.GetInt32(0);
				// The session unit must equal the row's unit, and a non-null stored id_ris must
				// equal the session resource. Otherwise nothing is saved, and the edit page is
				// shown again with a message.
				if (i != id_unt
					|| (!reader.IsDBNull(1) && reader.GetInt32(1) != id_ris))
				{
					reader.Close();
					m = "La modifica richiesta è consentita solo ";
					if (i != id_unt)
						m += "nell'unità di pertinenza!";
					else
						m += "operando per conto della risorsa erogatrice di pertinenza!";
					cxt.Write("appmessage", m);
					return exec_edit(conn, cxt);
				}
				Int32 ute = reader.GetInt32(2);
				DateTime dt_reg = reader.GetDateTime(3);
				string fl_stato = reader.IsDBNull(4)?String.Empty:reader.GetString(4);
				reader.Close();
				if (cmd_delete == 1)
				{
					// Profile 3 may delete only rows with its own id_ute. Any profile above 1 may
					// delete only within one day of dt_reg. Each update resets dt_reg (see below),
					// so a row saved at 10:00 stays deletable until 10:00 the next day.
					if (cxt.session.id_pro == 3 && ute != id_ute)
					{
						cxt.ErrorDefault("Profilo utente insufficiente!");
						return false;
					}
					if (cxt.session.id_pro > 1
						&& dt_reg.AddDays(1) < DateTime.Now)
					{
						cxt.ErrorDefault("Profilo utente insufficiente in relazione alla data dell'erogazione!");
						return false;
					}
				}
			}
			else
			{
				cmd_delete = 0;
				if (id_att == 0)
				{
					cxt.ErrorDefault("Attività non specificata!");
					return false;
				}
				if (id_ana == 0)
				{
					cxt.ErrorDefault("Anagrafica non specificata!");
					return false;
				}
				// The new id comes from CoDb.NewId on max(id_erz) and is written to the context
				// under id_erz.
				id_erz = CoDb.NewId(conn, "SELECT max(id_erz) FROM tp_erz");
				cxt.Write("id_erz", id_erz);
			}

			if (cmd_delete == 1)
			{
				// With no linked documents the row is physically deleted and the person's card is
				// shown. With documents, the row is instead marked 'A' once, and a second request
				// only reports the document count.
				Int32 n = CoDb.GetANumber(conn, "SELECT count(*) FROM td_docerz WHERE id_erz=" + id_erz);
				if(n == 0)
				{
					cmd_db = conn.CreateCommand();
					cmd_db.CommandText = "DELETE FROM tp_erz WHERE id_erz=" + id_erz;
					cmd_db.ExecuteNonQuery();
					cxt.Write("appmessage", "L'erogazione è stata eliminata!");
					return CoAppAna.exec_card(conn, cxt);
				}
				string fl_stato = CoDb.GetAString(conn, "SELECT fl_stato FROM tp_erz WHERE id_erz=" + id_erz);
				if (fl_stato != "A")
				{
					cmd_db = conn.CreateCommand();
					cmd_db.CommandText = "UPDATE tp_erz SET fl_stato='A' WHERE id_erz=" + id_erz;
					cmd_db.ExecuteNonQuery();
					cxt.Write("appmessage", "La registrazione e' stata annullata!");
					return exec_edit(conn, cxt);
				}
				cxt.Write("appmessage", "La registrazione contiene " + n + " documenti che ne impediscono l'eliminazione!");
				return exec_edit(conn, cxt);
			}

			// Dates count only at exactly 10 characters and times at exactly 5. Any other length
			// is treated as absent.
			if ((val=cxt.Read("dt_richiesta")).Length == 10) dt_richiesta = val;
			if ((val=cxt.Read("dt_proposta")).Length == 10) dt_proposta = val;
			if ((val=cxt.Read("dt_inizio")).Length == 10) dt_inizio = val;
			if ((val=cxt.Read("dt_fine")).Length == 10) dt_fine = val;
			if ((val=cxt.Read("tm_inizio")).Length == 5) tm_inizio = val;
			if ((val=cxt.Read("tm_fine")).Length == 5) tm_fine = val;
			if ((val=cxt.Read("nota")).Length > 0) nota = val;
			cmd_db = conn.CreateCommand();
			if (cmd_delete == 0)
			{
				DateTime dx_inizio;
				// Rejects an insert when the latest start for the same unit, person and activity
				// is on or after the new start date, or after today's midnight when no date is
				// given. Example: an existing start of 09:30 today and a new dt_inizio of today's
				// date give 09:30 >= 00:00, so the insert is refused.
				sq = "SELECT max(dt_inizio) FROM tp_erz WHERE id_unt=" + id_unt + " and id_ana=" + id_ana + " and id_att=" + id_att;
				cmd_db.CommandText = sq;
				reader = cmd_db.ExecuteReader();
				if (reader.Read() && !reader.IsDBNull(0))
				{
					dx_inizio = reader.GetDateTime(0);
					if((dt_inizio.Length == 10 && dx_inizio >= DateTime.Parse(dt_inizio))
						|| (dt_inizio.Length != 10 && dx_inizio >= DateTime.Now.Date))
					{
						reader.Close();
						cxt.ErrorDefault("Il Sistema non permette di registrare due volte la stessa attivita' allo stesso paziente nello stesso giorno e nella stessa unita' operativa!");
						return false;
					}
				}
				reader.Close();
				// The column list in sq and the value list in m grow in step. Each optional column
				// adds one "?" and its parameter at the same position, with dt_reg last.
				sq = "INSERT INTO tp_erz (id_erz,id_unt,id_ris,id_att,id_ctr,id_ana,id_ctt,id_ute";
				m = " VALUES (" + id_erz + "," + id_unt + "," + id_ris + "," + id_att + "," + id_ctr + "," + id_ana + "," + id_ctt + "," + id_ute;
				if (dt_richiesta.Length == 10)
				{
					sq += ",dt_richiesta";
					m += ",?";
					CoDb.AddParamDate(cxt, cmd_db,"?", DateTime.Parse(dt_richiesta));
				}
				if (dt_proposta.Length == 10)
				{
					sq += ",dt_proposta";
					m += ",?";
					CoDb.AddParamDate(cxt, cmd_db,"?", DateTime.Parse(dt_proposta));
				}
				// A start or end time is stored only when both its date and its time are present.
				if (dt_inizio.Length == 10 && tm_inizio.Length == 5)
				{
					sq += ",dt_inizio";
					m += ",?";
					CoDb.AddParamDate(cxt, cmd_db,"?", DateTime.Parse(dt_inizio+" "+tm_inizio));
				}
				if (dt_fine.Length == 10 && tm_fine.Length == 5)
				{
					sq += ",dt_fine";
					m += ",?";
					CoDb.AddParamDate(cxt, cmd_db,"?", DateTime.Parse(dt_fine+" "+tm_fine));
				}
				if (nota.Length > 0)
				{
					sq += ",nota";
					m += ",?";
					CoDb.AddParam(cmd_db, "?", nota);
				}
				sq += ",dt_reg";
				m += ",?";
				CoDb.AddParamDate(cxt, cmd_db,"?", DateTime.Now);
				sq += ")" + m + ")";
			}
			else
			{
				// An update never changes id_att or id_ana, and id_ute is set to the current user.
				// Missing dates keep their stored values, while an empty note is set to null.
				sq = "UPDATE tp_erz SET id_unt=" + id_unt
					+ ",id_ris=" + id_ris
					+ ",id_ctr=" + id_ctr + ",id_ctt=" + id_ctt
					+ ",id_ute=" + id_ute;
				if (dt_richiesta.Length == 10)
				{
					sq += ",dt_richiesta=?";
					CoDb.AddParamDate(cxt, cmd_db, "?", DateTime.Parse(dt_richiesta));
				}
				if (dt_proposta.Length == 10)
				{
					sq += ",dt_proposta=?";
					CoDb.AddParamDate(cxt, cmd_db, "?", DateTime.Parse(dt_proposta));
				}
				if (dt_inizio.Length == 10 && tm_inizio.Length == 5)
				{
					sq += ",dt_inizio=?";
					CoDb.AddParamDate(cxt, cmd_db, "?", DateTime.Parse(dt_inizio+" "+tm_inizio));
				}
				if (dt_fine.Length == 10 && tm_fine.Length == 5)
				{
					sq += ",dt_fine=?";
					CoDb.AddParamDate(cxt, cmd_db, "?", DateTime.Parse(dt_fine+" "+tm_fine));
				}
				if (nota.Length > 0)
				{
					sq += ",nota=?";
					CoDb.AddParam(cmd_db, "?", nota);
				}
				else sq += ",nota=null";
				sq += ",dt_reg=?";
				CoDb.AddParamDate(cxt, cmd_db, "?", DateTime.Now);
				sq += " WHERE id_erz=" + id_erz;
			}
			cmd_db.CommandText = sq;
			// appdebug holds the SQL only while the statement runs. It is deleted afterwards, so
			// it remains in the context only if ExecuteNonQuery throws.
			cxt.Write("appdebug", sq);
			cmd_db.ExecuteNonQuery();
			cxt.Delete("appdebug");
			cxt.Write("appmessage", "Aggiornamento Correttamente Effettuato!");

			return exec_edit(conn, cxt);
		}
	}
}
