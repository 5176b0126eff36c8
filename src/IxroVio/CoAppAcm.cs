/*
 * Implements an accounting module. Exec dispatches on cxt.prm to handlers that build a
 * profile-dependent menu, list and edit the movements of an accounting relationship, import
 * movements from an uploaded CSV file, and maintain relationships and user-relationship grants.
 * Each listing handler first reads and removes a posted "xml" value from the context and applies
 * it through its matching post_ method, so the query that follows already reflects the change. It
 * then renders rows as <tbldata> XML and the editable field layout as <tbledit> XML, and writes
 * both into the context along with the page title and template. exec_load always ends by calling
 * exec_movs, passing on the dtip/dtfp values it wrote so the listing covers the imported range.
 */
using System;
using System.Data;
using System.Xml;
using System.Text;
using System.Web;
using System.Security.Cryptography;
using System.Xml.XPath;

namespace IxroVio {
/// <summary>
/// All members are static and there are no fields, so every value a handler needs comes from the
/// CoWebContext and the connection passed in.
/// </summary>
public class CoAppAcm {

//
//  Gestione Account - Configurazione
//
// -------------------------------------------------------------------------
// Exec
// -------------------------------------------------------------------------
public static bool Exec(IDbConnection conn, CoWebContext cxt) {
// ---------------------------------------------------------
//  Determina da id_obj il prm per valorizzare cxt.prm
//  Display della form relativa oppure se il valore è 
//  inesistente notifica un messaggio di errore !
// ---------------------------------------------------------
//  NB: le sub routines utilizzano parametri della request
//  in input quindi sono solidali con la pagina referer ma
//  per il resto sono conformi allo standard CoApp !
// ---------------------------------------------------------
    switch (cxt.prm) {
    // An empty prm goes to CoAppWelcome's home page; this class's own exec_home is reached only
    // through "menu".
    case "": 
        return CoAppWelcome.exec_home(conn, cxt);
    case "menu": 
        return exec_home(conn, cxt);
    case "movs": 
        return exec_movs(conn, cxt);
    case "load": 
        return exec_load(conn, cxt);
    case "rap": 
        return exec_rap(conn, cxt);
    case "uterap": 
        return exec_uterap(conn, cxt);
    default: 
        // The message names the operation through cxt.oid and its description from the "op" table,
        // not the unknown prm value, and returning false reports the failure to the caller.
        cxt.errormsg = "L'operazione " + CoDb.Id2Ds(conn, "op", cxt.oid, cxt.dbType) + " [" + cxt.oid + "] non e' implementata nel modulo ACM di questo sistema !";
        return false; 
    }
}

// -------------------------------------------------------------------------
// exec_home
// -------------------------------------------------------------------------
private static bool exec_home(IDbConnection conn, CoWebContext cxt) {
    string xml = string.Empty;
    // Profile numbers 1 to 4 choose the menu title; in the checks below a lower number means wider
    // rights.
    if (cxt.session.id_pro == 1) xml = "<menu title='Profilo Amministratore'>";
    else if (cxt.session.id_pro == 2) xml = "<menu title='Profilo Superutente'>";
    else if (cxt.session.id_pro == 3) xml = "<menu title='Profilo Utente'>";
    else if (cxt.session.id_pro == 4) xml = "<menu title='Profilo Visitatore'>";
    // Only profile 1 (or lower) gets the relationship and user-grant pages, so for example profile
    // 2 sees only the movements entry.
    if (cxt.session.id_pro <= 1) {
        xml += "<item tag='acm' prm='rap' hint='Definisce Rapporti Contabili'>Rapporti</item>";
        xml += "<item tag='acm' prm='uterap' hint='Autorizza gli utenti ad accedere ai rapporti contabili'>Utenti/Rapporti</item>";
    }
    // Profiles 1 to 3 get the movements entry; profile 4 gets a menu with no items.
    if (cxt.session.id_pro <= 3) xml += "<item tag='acm' prm='movs' hint='Gestione movimenti contabili'>Movimenti</item>";
    xml += "</menu>";
    // Each item's prm matches a case in Exec, which is how a menu choice comes back to this class.
    cxt.Write("submenu", xml);
    cxt.Write("page", "Gestione Contabile");
    cxt.Write("template", "main\\submenu.aspx");
    return true;
}

// -------------------------------------------------------------------------
// exec_load
// -------------------------------------------------------------------------
private static bool exec_load(IDbConnection conn, CoWebContext cxt) {
    // Zero means no relationship was chosen, and in that case the import below is skipped.
    int rap = cxt.ReadNumber("rap");
// ---------------------------------------------------------
//  Legge un file CSV da caricare come movimenti
// ---------------------------------------------------------
    if (rap == 0 || CoDb.GetANumber(conn, "select id_pro from tc_uterap where id_ute="+cxt.uid+" and id_rap="+rap) == 0) {}
    else if (cxt.all.Count != 1) cxt.Write("info", "Selezionare un file da caricare!");
    else {
        // Reached only when rap is nonzero, the user holds a nonzero profile for it in tc_uterap,
        // and exactly one upload is present; otherwise nothing is imported and only the listing is
        // shown.
        char[] sep = new char[]{';'};
        char[] quote = new char[]{'"'};
        // The name comes from cxt.all while the content is read from the first file of the
        // request.
        string fn = cxt.all[0];
        int fl = cxt.req.Files[0].ContentLength;
        // An empty upload is reported and nothing is read.
        if (fl == 0) cxt.Write("info", "Errore nella trasmissione del file " + fn);
        else {
            System.IO.StreamReader sr = new System.IO.StreamReader(cxt.req.Files[0].InputStream);
            string line;
            // The first line is taken as a header: it must split into 8 semicolon-separated
            // fields, and it is then skipped.
            line = sr.ReadLine();
			string[] fields = line.Split(sep);
            if (fields.Length != 8) cxt.Write("info", "Formato del file non valido");
            else {
                IDbCommand cmd = conn.CreateCommand();
                IDbCommand cmdi = conn.CreateCommand();
                // A row counts as a duplicate when the relationship, operation date, value date,
                // amount and description all match an existing movement; account and reference are
                // not compared.
                cmd.CommandText = "SELECT m.id_mov FROM tc_mov m WHERE m.id_rap= "+rap+" and m.dt_ope=? and m.dt_val=? and m.importo=? and m.des=?";
                cmdi.CommandText = "INSERT INTO tc_mov (id_rap, id_mov, dt_ope, dt_val, importo, des)";
                cmdi.CommandText += " VALUES ("+rap+",?,?,?,?,?)";
                // New ids continue from the current maximum for this relationship. For example,
                // with a maximum of 40, the third added row gets 40 + 3 = 43.
                int id_mov_max = CoDb.GetANumber(conn, "select max(id_mov) from tc_mov where id_rap="+rap);
                bool found;
                int lette = 0;
                int aggiunti = 0;
                int duplicati = 0;
                int scartate = 0;
                while ((line = sr.ReadLine()) != null) {
                    if (line.Length == 0) continue;
                    fields = line.Split(sep);
                    // The date lengths are checked before the quotes are trimmed, so a
                    // 10-character date wrapped in double quotes has 12. The post-increment lets
                    // 11 bad rows through; on the 12th the counter already holds 11, so the import
                    // stops with scartate at 12.
                    if (fields.Length != 8 || fields[2].Length != 12 || fields[3].Length != 12) { if (scartate++>10) break; continue; }
                    // Trim removes only leading and trailing double quotes, not quotes inside a
                    // field.
                    for (int f = 0; f < 8; f++) fields[f] = fields[f].Trim(quote);
                    // dtip keeps the first accepted row's date and dtfp is overwritten with each
                    // row's date, so after the loop the two hold the first and last dates. Once
                    // trimmed these are 10 characters, which is the length exec_movs requires for
                    // its date filter.
                    if (lette == 0) cxt.Write("dtip", fields[2]);
                    cxt.Write("dtfp", fields[2]);
                    lette++;
                    fields[4] = fields[4].Replace('.',',');
                    CoDb.AddParamDate(cxt, cmd, "?", fields[2]);
                    CoDb.AddParamDate(cxt, cmd, "?", fields[3]);
                    CoDb.AddParam(cmd, "?", Convert.ToDouble(fields[4]));
                    CoDb.AddParam(cmd, "?", fields[6]);
                    // The "?" parameters are positional, so they are added in placeholder order:
                    // operation date, value date, amount, description (field 6).
                    IDataReader re = cmd.ExecuteReader();
                    found = re.Read();
                    re.Close();
                    // Clearing the parameters lets the same command be reused for the next row.
                    cmd.Parameters.Clear();
                    if (found) duplicati++;
                    else {
                        aggiunti++;
                        // The parameters follow the VALUES order: id, both dates, amount,
                        // description. The conto, rif and fl_ok columns are not written by the
                        // import.
                        CoDb.AddParam(cmdi, "?", id_mov_max + aggiunti);
                        CoDb.AddParamDate(cxt, cmdi, "?", fields[2]);
                        CoDb.AddParamDate(cxt, cmdi, "?", fields[3]);
                        CoDb.AddParam(cmdi, "?", Convert.ToDouble(fields[4]));
                        CoDb.AddParam(cmdi, "?", fields[6]);
                        cmdi.ExecuteNonQuery();
                        cmdi.Parameters.Clear();
                    }
                }
                // The rejected and duplicate counts appear only when nonzero; lette is used only
                // to detect the first accepted row.
                cxt.Write("info", "Elaborazione del file " + fn + " [" + fl + " bytes]: " + aggiunti + " movimenti aggiunti " + (scartate==0 ? "" : "("+scartate+" righe scartate) ") + (duplicati==0 ? "" : "("+duplicati+" movimenti duplicati) "));
            }
        }
    }
    // Every path, including the rejected ones, ends in the movements listing.
    return exec_movs(conn, cxt);
}

// -------------------------------------------------------------------------
// exec_movs
// -------------------------------------------------------------------------
private static bool exec_movs(IDbConnection conn, CoWebContext cxt) {
    // These flags only change the summary text written to "contesto".
    bool post_filter_fl_ok = false;
    bool post_filter_conto = false;
    int count, rap, id_pro;
    string sql, xml, xml_old;
    IDbCommand cmd = conn.CreateCommand();
// ---------------------------------------------------------
//  Posting del form di edit 
//  Se presente altera il database in base al contenuto
// ---------------------------------------------------------
    xml_old = cxt.Read("xml");
    cxt.Delete("xml");
    rap = cxt.ReadNumber("rap");
    // The date bounds, account filter and saldo flag come from the request; when set, "saldo"
    // triggers the total balance query further down.
    string dtip = cxt.Read("dtip");
    string dtfp = cxt.Read("dtfp");
    string qbe_conto = cxt.Read("qbe_conto");
    string qbe_saldo = cxt.Read("saldo");
// ---------------------------------------------------------
//  Proposta dell'elemento <select>
// ---------------------------------------------------------
    xml = "\n<SELECT name ='rap' onchange='fSubmit(frm,\"acm\",\"movs\")'>\n";
    // Only relationships the user holds in tc_uterap are offered, with the current rap
    // preselected; changing the selection resubmits to movs.
    xml += CoDb.MakeOptionList(conn, "select r.id_rap, r.ds_rap from tc_uterap ur, tc_rap r where ur.id_ute="+cxt.uid+" and ur.id_rap=r.id_rap and ur.id_pro<=4 order by 2", rap, false);
    xml += "\n</SELECT>\n";
    cxt.Write("elenco", xml);

    // Any nonzero profile on the relationship passes; the value itself is not compared further.
    if (rap > 0) id_pro = CoDb.GetANumber(conn, "select id_pro from tc_uterap where id_ute="+cxt.uid+" and id_rap="+rap);
    else id_pro = 0;
    if (id_pro == 0) {
        cxt.Write("info", "Selezionare un rapporto contabile su cui si hanno diritti sufficienti!");
        // Forcing rap to 0 skips the posted edit and makes the listing query match id_rap=0.
        rap = 0;
    }
    // The edit is applied before the query so the table shows its effect. On failure, xml holds
    // the error text, which is HTML-encoded into the info message.
    if (rap > 0 && xml_old.Length > 0) {
        xml = xml_old;
        if (!post_mov(conn, cxt, cmd, rap, ref xml))
            cxt.Write("info", "Operazione richiesta non valida: [" + HttpUtility.HtmlEncode(xml) + "]");
    }
// ---------------------------------------------------------
//  Query dei movimenti
// ---------------------------------------------------------
    sql = "SELECT m.id_mov, m.dt_ope, m.dt_val, m.importo, m.conto, m.rif, m.des, m.fl_ok";
    // rap is an int, so concatenating it yields only digits.
    sql += " FROM tc_mov m WHERE m.id_rap= " + rap;
    // The account filter takes priority. With no account and no dates, only unchecked rows (fl_ok
    // null or empty) are listed. With dates and no account, every row in the range is listed.
    if (qbe_conto.Length > 0) {
        sql += " and m.conto=?";
        CoDb.AddParam(cmd, "?", qbe_conto);
        post_filter_conto = true;
    } else if (dtip.Length == 0 && dtfp.Length == 0) {
        sql += " and (m.fl_ok is null or m.fl_ok='')";
        post_filter_fl_ok = true;
    }
    // Only a 10-character value is used as a bound, and any other length is ignored. Parameters
    // are added in the same order their placeholders appear: account, start, end.
    if (dtip.Length == 10) {
        sql += " and m.dt_ope>=?";
        CoDb.AddParamDate(cxt, cmd, "?", dtip);
    }
    if (dtfp.Length == 10) {
        sql += " and m.dt_ope<=?";
        CoDb.AddParamDate(cxt, cmd, "?", dtfp);
    }
    sql += " ORDER BY dt_ope, dt_val";
    cmd.CommandText = sql;
// ---------------------------------------------------------
//  Esecuzione della query mediante ExecuteReader
// ---------------------------------------------------------
    IDataReader re = cmd.ExecuteReader();
    cxt.Write("header_tbldata","<tr class='reverse'><td>#</td><td>Data Operazione</td><td>Data Contabile</td><td>Importo</td><td>Conto</td><td>Riferimento</td><td>Descrizione</td><td>Check</td></tr>");
    xml = "<tbldata>";
    double saldo_parziale = 0.0;
    string dip = dtip;
    string dfp = dtfp;
    // count < 250 is tested before Read, so the loop stops without consuming a 251st row. dip and
    // dfp end up holding the first and last listed operation dates.
    for (count = 0; count < 250 && re.Read(); count++) {
        if (count == 0 && !re.IsDBNull(1)) dip = re.GetDateTime(1).ToString("dd/MM/yyyy");
        if (!re.IsDBNull(1)) dfp = re.GetDateTime(1).ToString("dd/MM/yyyy");
        xml += "<r k='"+re.GetInt32(0)+"'>";
        xml += "<f>"+re.GetInt32(0)+"</f>";
        // The title attribute carries the weekday name in the current culture, and the cell text
        // shows the date.
        xml += "<f title='"+(re.IsDBNull(1) ? "" : re.GetDateTime(1).ToString("dddd"))+"'>"+(re.IsDBNull(1) ? "" : re.GetDateTime(1).ToString("dd/MM/yyyy"))+"</f>";
        xml += "<f title='"+(re.IsDBNull(2) ? "" : re.GetDateTime(2).ToString("dddd"))+"'>"+(re.IsDBNull(2) ? "" : re.GetDateTime(2).ToString("dd/MM/yyyy"))+"</f>";
        xml += "<f>"+(re.IsDBNull(3) ? "" : re.GetDouble(3).ToString())+"</f>";
        // This sums only the listed rows (at most 250), not the whole filtered set.
        if (!re.IsDBNull(3)) saldo_parziale += re.GetDouble(3);
        // The account appears both as the id attribute and as the text; both are HTML-encoded.
        xml += "<f id='"+(re.IsDBNull(4) ? "" : HttpUtility.HtmlEncode(re.GetString(4)))+"'>"+(re.IsDBNull(4) ? "" : HttpUtility.HtmlEncode(re.GetString(4)))+"</f>";
        xml += "<f>"+(re.IsDBNull(5) ? "" : HttpUtility.HtmlEncode(re.GetString(5)))+"</f>";
        xml += "<f>"+(re.IsDBNull(6) ? "" : HttpUtility.HtmlEncode(re.GetString(6)))+"</f>";
        string fl_ok = re.IsDBNull(7) ? "" : HttpUtility.HtmlEncode(re.GetString(7));
        xml += "<f id='"+fl_ok+"'>"+fl_ok+"</f>";
        xml += "</r>";
    }
    xml += "</tbldata>";
    // The extra Read checks whether a 251st row exists. The && means it runs only when the cap was
    // reached.
    bool segue = count >= 250 && re.Read();
    re.Close();
    // Clearing the parameters is needed because cmd is reused at the saldo query, which has no
    // placeholders.
    cmd.Parameters.Clear();
    // The dates from the listing are written back only when the request had no valid bound, so the
    // form shows the range actually displayed.
    if (dtip.Length != 10) cxt.Write("dtip", dip);
    if (dtfp.Length != 10) cxt.Write("dtfp", dfp);
    // Example output: "250 movimenti da controllare trovati (segue...)".
    cxt.Write("contesto", count + " movimenti " + (post_filter_conto ? "("+qbe_conto+") " : "") + (post_filter_fl_ok ? "da controllare " : "") + "trovati" + (segue ? " (segue...)" : ""));
    cxt.Write("saldo_parziale", saldo_parziale.ToString());
    cxt.Write("xml_tbldata", xml);
    if (qbe_saldo.Length > 0) {
        // The total covers every movement of the relationship, ignoring the account and date
        // filters.
        cmd.CommandText = "select sum(importo) from tc_mov where id_rap=" + rap;
        object tot = cmd.ExecuteScalar();
        double saldo_totale = (tot == null || tot is DBNull) ? 0.0 : (double)tot;
        cxt.Write("saldo_totale", saldo_totale.ToString());
    }
    xml = "<tbledit>";
    // The set indices 0 to 7 follow the cell order of each row, and the ids are the f names that
    // post_mov reads back.
    xml += "<field set='0' post='S' id='ID_MOV' label='N.ro Movimento' type='number' mandatory='S'/>";
    xml += "<field set='1' post='S' id='DT_OPE' label='Data operazione' type='date'/>";
    xml += "<field set='2' post='S' id='DT_VAL' label='Data contabile' type='date'/>";
    xml += "<field set='3' post='S' id='IMPORTO' label='Importo' type='number' mandatory='S'/>";
    xml += "<field set='4' post='S' id='CONTO' label='Conto' type='select' mandatory='S'>";
    // The account choices are the distinct accounts across all of tc_mov, not only this
    // relationship.
    xml += CoDb.MakeOptionList(conn, "select distinct conto, conto from tc_mov order by 1", string.Empty, true);
    xml += "</field>";
    xml += "<field set='5' post='S' id='RIF' label='Riferimento' type='icstring' length='50' />";
    xml += "<field set='6' post='S' id='DES' label='Descrizione' type='icstring' length='255' />";
    xml += "<field set='7' post='S' id='FL_OK' label='Check' type='string' length='1' />";
    xml += "</tbledit>";
    cxt.Write("xml_tbledit", xml);
    cxt.Write("page", "Movimenti Contabili");
    cxt.Write("template", "acm\\acmmovs_auto.aspx");
    return true;
}

// -------------------------------------------------------------------------
// post_mov
// -------------------------------------------------------------------------
private static bool post_mov(IDbConnection conn, CoWebContext cxt, IDbCommand cmd, int rap, ref string xml) {
    XmlDocument doc = new XmlDocument();
    // With no resolver, the posted document cannot make the parser fetch external DTDs or
    // entities.
    doc.XmlResolver = null;
    try {
        // On a parse error, the exception text is appended to xml, which the caller receives
        // through ref and displays.
        doc.LoadXml(xml);
    } catch(Exception e) { 
        xml = xml + "<br/>ERRORE: <i>" + e.ToString() + "</i>";
        return false;
    }
    XPathNavigator navi = doc.CreateNavigator();
    XPathNodeIterator iterator = navi.Select("/edit");
    if (!iterator.MoveNext()) return false;
    string op = iterator.Current.GetAttribute("op", navi.NamespaceURI);
    iterator = navi.Select("/edit/r");
    if (!iterator.MoveNext()) return false;
    // k is the id of the existing row; an insert is accepted only when it converts to 0.
    int id_mov = CoApp.utString2Number(iterator.Current.GetAttribute("k", navi.NamespaceURI));
    iterator = navi.Select("/edit/r/f[@n='ID_MOV']");
    if (!iterator.MoveNext()) return false;
    int new_id = CoApp.utString2Number(iterator.Current.Value);
    iterator = navi.Select("/edit/r/f[@n='DT_OPE']");
    DateTime dt_ope, dt_val;
    // Both dates must parse with DateTime.TryParse in the current culture, otherwise the whole
    // edit is refused. Every field is required, even for a delete.
    if (!iterator.MoveNext() || !DateTime.TryParse(iterator.Current.Value, out dt_ope)) return false;
    iterator = navi.Select("/edit/r/f[@n='DT_VAL']");
    if (!iterator.MoveNext() || !DateTime.TryParse(iterator.Current.Value, out dt_val)) return false;
    iterator = navi.Select("/edit/r/f[@n='IMPORTO']");
    if (!iterator.MoveNext()) return false;
    double importo = Convert.ToDouble(iterator.Current.Value);
    iterator = navi.Select("/edit/r/f[@n='CONTO']");
    if (!iterator.MoveNext()) return false;
    string conto = iterator.Current.Value;
    iterator = navi.Select("/edit/r/f[@n='RIF']");
    if (!iterator.MoveNext()) return false;
    string rif = iterator.Current.Value;
    iterator = navi.Select("/edit/r/f[@n='DES']");
    if (!iterator.MoveNext()) return false;
    string des = iterator.Current.Value;
    iterator = navi.Select("/edit/r/f[@n='FL_OK']");
    if (!iterator.MoveNext()) return false;
    string fl_ok = iterator.Current.Value;
    // Update and delete need a positive id, and insert needs 0; any other combination returns
    // false without touching the database. Every statement is restricted to rap, so an id
    // belonging to another relationship matches nothing.
    if (op.CompareTo("update") == 0 && id_mov > 0) {
        // Parameters are added in the same order as the SET list.
        cmd.CommandText = "UPDATE tc_mov SET dt_ope=?,dt_val=?,importo=?,conto=?,rif=?,des=?,fl_ok=? WHERE id_rap="+rap+" and id_mov="+id_mov;
        CoDb.AddParamDate(cxt, cmd, "?", dt_ope);
        CoDb.AddParamDate(cxt, cmd, "?", dt_val);
        CoDb.AddParam(cmd, "?", importo);
        CoDb.AddParam(cmd, "?", conto);
        CoDb.AddParam(cmd, "?", rif);
        CoDb.AddParam(cmd, "?", des);
        CoDb.AddParam(cmd, "?", fl_ok);
        cxt.Write("info", "Aggiornamento effettuato!");
    } else if (op == "delete" && id_mov > 0) {
        cmd.CommandText = "DELETE FROM tc_mov WHERE id_rap="+rap+" and id_mov="+id_mov;
        cxt.Write("info", "Cancellazione effettuata!");
    } else if (op == "insert" && id_mov == 0) {
        // id_mov is numbered within each relationship, since the maximum is taken only over rows
        // of rap.
        id_mov = CoDb.NewId(conn, "SELECT MAX(id_mov) FROM tc_mov WHERE id_rap="+rap);
        cmd.CommandText = "INSERT INTO tc_mov (id_rap, id_mov, dt_ope, dt_val, importo, conto, rif, des, fl_ok)";
        cmd.CommandText += " VALUES ("+rap+","+id_mov+",?,?,?,?,?,?,?)";
        CoDb.AddParamDate(cxt, cmd, "?", dt_ope);
        CoDb.AddParamDate(cxt, cmd, "?", dt_val);
        CoDb.AddParam(cmd, "?", importo);
        CoDb.AddParam(cmd, "?", conto);
        CoDb.AddParam(cmd, "?", rif);
        CoDb.AddParam(cmd, "?", des);
        CoDb.AddParam(cmd, "?", fl_ok);
        cxt.Write("info", "Inserimento effettuato!");
    } else return false;
    // On failure, the exception and SQL text are appended to xml for display.
    try {
        cmd.ExecuteNonQuery();
    } catch(Exception e) {
        xml = xml + "ERRORE: " + e.ToString() + " IN " + cmd.CommandText;
        cmd.Parameters.Clear();
        return false; }
    // Clearing the parameters on both paths matters because exec_movs reuses this command for its
    // listing query.
    cmd.Parameters.Clear();
    return true;
}

// -------------------------------------------------------------------------
// exec_rap
// -------------------------------------------------------------------------
private static bool exec_rap(IDbConnection conn, CoWebContext cxt) {
    int dom;
    string sql, xml, xml_old;
    IDbCommand cmd = conn.CreateCommand();
// ---------------------------------------------------------
//  Posting del form di edit 
//  Se presente altera il database in base al contenuto
// ---------------------------------------------------------
    xml_old = cxt.Read("xml");
    cxt.Delete("xml");
    // A dom from the request takes precedence; without one, the context's own dom is used.
    dom = cxt.ReadNumber("dom");
    if (dom == 0) dom = cxt.dom;
    // The posted edit is applied before the query so the list shows the result.
    if (xml_old.Length > 0) {
        xml = xml_old;
        if (!post_rap(conn, cxt, cmd, dom, ref xml))
            cxt.Write("info", "Operazione richiesta non valida: [" + HttpUtility.HtmlEncode(xml) + "]");
    }
// ---------------------------------------------------------
//  Query dei rapporti
// ---------------------------------------------------------
    sql = "SELECT r.id_rap, r.ds_rap, r.cd_rap";
    // Only relationships of the selected dom are listed, sorted by description.
    sql += " FROM tc_rap r WHERE r.id_dom= " + dom;
    sql += " ORDER BY r.ds_rap";
    cmd.CommandText = sql;
// ---------------------------------------------------------
//  Esecuzione della query mediante ExecuteReader
// ---------------------------------------------------------
    IDataReader re = cmd.ExecuteReader();
    cxt.Write("header_tbldata","<tr class='reverse'><td>ID</td><td>Rapporto</td><td>Codice</td></tr>");
    xml = "<tbldata>";
    int ai;
    // Read is tested before the cap here, so at most 250 rows are rendered and no continuation
    // marker is written.
    for (ai = 0; re.Read() && ai < 250; ai++) {
        xml += "<r k='"+re.GetInt32(0)+"'>";
        xml += "<f>"+re.GetInt32(0)+"</f>";
        xml += "<f>"+(re.IsDBNull(1) ? "" : HttpUtility.HtmlEncode(re.GetString(1)))+"</f>";
        xml += "<f>"+(re.IsDBNull(2) ? "" : HttpUtility.HtmlEncode(re.GetString(2)))+"</f>";
        xml += "</r>";
    }
    xml += "</tbldata>";
    re.Close();
    cxt.Write("xml_tbldata", xml);
// ---------------------------------------------------------
//  Composizione dell'XML con i campi del form e schedatura
// ---------------------------------------------------------
    xml = "<tbledit>";
    // The field ids ID_RAP, DS_RAP and CD_RAP are the f names post_rap reads.
    xml += "<field set='0' post='S' id='ID_RAP' label='Rapporto Contabile' type='number' mandatory='S'/>";
    xml += "<field set='1' post='S' id='DS_RAP' label='Descrizione' type='icstring' length='100'/>";
    xml += "<field set='2' post='S' id='CD_RAP' label='Codice Esterno' type='icstring' length='10'/>";
    xml += "</tbledit>";
    cxt.Write("xml_tbledit", xml);
    // "autoprm" carries the same prm that Exec used to reach this page.
    cxt.Write("autoprm", "rap");
    cxt.Write("page", "Rapporti contabili");
    xml = "\n<SELECT name ='dom' onchange='fSubmit(frm,\"acm\",\"rap\")'>\n";
    // Choosing another dom resubmits to the rap page, which then lists that dom's relationships.
    xml += CoDb.MakeOptionList(conn, "select id_dom, ds_dom from ts_dom order by 2", dom, true);
    xml += "\n</SELECT>\n";
    cxt.Write("elenco", "Elenco dei rapporti contabili in " + xml);
    cxt.Write("template", "acm\\acmtbledit_auto.aspx");
    return true;
}

// -------------------------------------------------------------------------
// post_rap
// -------------------------------------------------------------------------
private static bool post_rap(IDbConnection conn, CoWebContext cxt, IDbCommand cmd, int dom, ref string xml) {
    XmlDocument doc = new XmlDocument();
    doc.XmlResolver = null;
    try {
        doc.LoadXml(xml);
    } catch(Exception e) { 
        xml = xml + "<br/>ERRORE: <i>" + e.ToString() + "</i>";
        return false;
    }
    XPathNavigator navi = doc.CreateNavigator();
    XPathNodeIterator iterator = navi.Select("/edit");
    if (!iterator.MoveNext()) return false;
    string op = iterator.Current.GetAttribute("op", navi.NamespaceURI);
    iterator = navi.Select("/edit/r");
    if (!iterator.MoveNext()) return false;
    // k holds the existing relationship id, and 0 signals an insert.
    int id_rap = CoApp.utString2Number(iterator.Current.GetAttribute("k", navi.NamespaceURI));
    iterator = navi.Select("/edit/r/f[@n='ID_RAP']");
    if (!iterator.MoveNext()) return false;
    int new_id = CoApp.utString2Number(iterator.Current.Value);
    iterator = navi.Select("/edit/r/f[@n='DS_RAP']");
    if (!iterator.MoveNext()) return false;
    string ds_rap = iterator.Current.Value;
    iterator = navi.Select("/edit/r/f[@n='CD_RAP']");
    if (!iterator.MoveNext()) return false;
    string cd_rap = iterator.Current.Value;
    // Update and delete are keyed by id_rap alone; dom is used only to set the owner of a new row.
    if (op.CompareTo("update") == 0 && id_rap > 0) {
        cmd.CommandText = "UPDATE tc_rap SET ds_rap=?, cd_rap=? WHERE id_rap="+id_rap;
        CoDb.AddParam(cmd, "?", ds_rap);
        CoDb.AddParam(cmd, "?", cd_rap);
        cxt.Write("info", "Aggiornamento effettuato!");
    } else if (op == "delete" && id_rap > 0) {
        cmd.CommandText = "DELETE FROM tc_rap WHERE id_rap="+id_rap;
        cxt.Write("info", "Cancellazione effettuata!");
    } else if (op == "insert" && id_rap == 0) {
        // Unlike movements, relationship ids come from the maximum over the whole table, not per
        // dom.
        id_rap = CoDb.NewId(conn, "SELECT MAX(id_rap) FROM tc_rap");
        // Parameters follow the column order: id, description, code, dom.
        cmd.CommandText = "INSERT INTO tc_rap (id_rap, ds_rap, cd_rap, id_dom) VALUES (?,?,?,?)";
        CoDb.AddParam(cmd, "?", id_rap);
        CoDb.AddParam(cmd, "?", ds_rap);
        CoDb.AddParam(cmd, "?", cd_rap);
        CoDb.AddParam(cmd, "?", dom);
        cxt.Write("info", "Inserimento effettuato!");
    } else return false;
    try {
        cmd.ExecuteNonQuery();
    } catch(Exception e) {
        xml = xml + "ERRORE: " + e.ToString() + " IN " + cmd.CommandText;
        cmd.Parameters.Clear();
        return false; }
    cmd.Parameters.Clear();
    return true;
}

// -------------------------------------------------------------------------
// exec_uterap
// -------------------------------------------------------------------------
private static bool exec_uterap(IDbConnection conn, CoWebContext cxt) {
    int dom;
    string sql, xml, xml_old;
    IDbCommand cmd = conn.CreateCommand();
// ---------------------------------------------------------
//  Posting del form di edit 
//  Se presente altera il database in base al contenuto
// ---------------------------------------------------------
    xml_old = cxt.Read("xml");
    cxt.Delete("xml");
    dom = cxt.ReadNumber("dom");
    // With no dom in the request, the context's dom is used, as in exec_rap.
    if (dom == 0) dom = cxt.dom;
    if (xml_old.Length > 0) {
        xml = xml_old;
        if (!post_uterap(cxt, cmd, ref xml))
            cxt.Write("info", "Operazione richiesta non valida: [" + HttpUtility.HtmlEncode(xml) + "]");
    }
// ---------------------------------------------------------
//  Query dei rapporti
// ---------------------------------------------------------
    sql = "SELECT x.id_ute,"+CoDb.opConcat(cxt.dbType, "a.nome", "a.cognome")+", y.id_rap, y.ds_rap, xy.id_pro, p.ds_pro";
    sql += " FROM ts_ute x, tc_rap y, tc_uterap xy, ts_pro p, ta_ana a";
    // Both the user and the relationship must belong to the selected dom for a grant to appear.
    sql += " WHERE x.id_ana=a.id_ana and x.id_ute=xy.id_ute and y.id_rap=xy.id_rap and xy.id_pro=p.id_pro and x.id_dom="+dom;
    sql += " and y.id_dom="+dom;
    // Rows are sorted by user name, then by relationship description.
    sql += " ORDER BY 2,4";
    cmd.CommandText = sql;
// ---------------------------------------------------------
//  Esecuzione della query mediante ExecuteReader
// ---------------------------------------------------------
    IDataReader re = cmd.ExecuteReader();
    cxt.Write("header_tbldata","<tr class='reverse'><td>Utente</td><td>Rapporto</td><td>Profilo</td></tr>");
    xml = "<tbldata>";
    int ai, id_ute, id_rap, id_pro;
    for (ai = 0; re.Read() && ai < 250; ai++) {
        id_ute = re.GetInt32(0);
        id_rap = re.GetInt32(2);
        id_pro = re.GetInt32(4);
        // The row key joins both ids, so user 7 with relationship 12 gives k='7:12'; post_uterap
        // splits it on ':'.
        xml += "<r k='"+id_ute+":"+id_rap+"'>";
        // Each cell carries the numeric id in its id attribute and the encoded description as
        // text.
        xml += "<f id='"+id_ute+"'>"+(re.IsDBNull(1) ? "" : HttpUtility.HtmlEncode(re.GetString(1)))+"</f>";
        xml += "<f id='"+id_rap+"'>"+(re.IsDBNull(3) ? "" : HttpUtility.HtmlEncode(re.GetString(3)))+"</f>";
        xml += "<f id='"+id_pro+"'>"+(re.IsDBNull(5) ? "" : HttpUtility.HtmlEncode(re.GetString(5)))+"</f>";
        xml += "</r>";
    }
    xml += "</tbldata>";
    re.Close();
// ---------------------------------------------------------
//  Composizione dell'XML con i campi del form e schedatura
// ---------------------------------------------------------
    cxt.Write("xml_tbldata", xml);
    xml = "<tbledit>";
    xml += "<field set='0' post='S' id='UTE' label='Utente' type='select' mandatory='S'>";
    // The user and relationship choices are limited to the selected dom; the profile list
    // preselects 1.
    xml += CoDb.MakeOptionList(conn, "select u.id_ute,"+CoDb.opConcat(cxt.dbType, "a.nome", "a.cognome")+" FROM ta_ana a, ts_ute u WHERE u.id_ana=a.id_ana and u.id_dom="+dom+" order by 2", 0, false);
    xml += "</field>";
    xml += "<field set='1' post='S' id='RAP' label='Rapporto' type='select' mandatory='S'>";
    xml += CoDb.MakeOptionList(conn,"select id_rap, ds_rap from tc_rap where id_dom="+dom+" order by 2", 0, false);
    xml += "</field>";
    xml += "<field set='2' post='S' id='PRO' label='Profilo' type='select' mandatory='S'>";
    xml += CoDb.MakeOptionList(conn, "select id_pro, ds_pro from ts_pro order by 2", 1, true);
    xml += "</field>";
    xml += "</tbledit>";
    cxt.Write("xml_tbledit", xml);
    cxt.Write("autoprm", "uterap");
    cxt.Write("page", "Utenti / Rapporti");
    xml = "\n<SELECT name ='dom' onchange='fSubmit(frm,\"acm\",\"uterap\")'>\n";
    xml += CoDb.MakeOptionList(conn, "select id_dom, ds_dom from ts_dom order by 2", dom, true);
    xml += "\n</SELECT>\n";
    cxt.Write("elenco", "Associazioni Utenti-Rapporti in " + xml);
    cxt.Write("template", "acm\\acmtbledit_auto.aspx");
    return true;
}

// -------------------------------------------------------------------------
// post_uterap
// -------------------------------------------------------------------------
private static bool post_uterap(CoWebContext cxt, IDbCommand cmd, ref string xml) {
    XmlDocument doc = new XmlDocument();
    doc.XmlResolver = null;
    try {
        doc.LoadXml(xml);
    } catch(Exception e) { 
        xml = xml + "<br/>ERRORE: <i>" + e.ToString() + "</i>";
        return false;
    }
    XPathNavigator navi = doc.CreateNavigator();
    XPathNodeIterator iterator = navi.Select("/edit");
    if (!iterator.MoveNext()) return false;
    string op = iterator.Current.GetAttribute("op", navi.NamespaceURI);
    iterator = navi.Select("/edit/r");
    if (!iterator.MoveNext()) return false;
    // The key is kept as text because it holds both ids of the existing grant.
    string key = iterator.Current.GetAttribute("k", navi.NamespaceURI);
    iterator = navi.Select("/edit/r/f[@n='UTE']");
    if (!iterator.MoveNext()) return false;
    int id_ute = CoApp.utString2Number(iterator.Current.Value);
    iterator = navi.Select("/edit/r/f[@n='RAP']");
    if (!iterator.MoveNext()) return false;
    int id_rap = CoApp.utString2Number(iterator.Current.Value);
    iterator = navi.Select("/edit/r/f[@n='PRO']");
    if (!iterator.MoveNext()) return false;
    int id_pro = CoApp.utString2Number(iterator.Current.Value);
    // "1:1" is the shortest valid key, hence the length of 3. The update rewrites all three
    // columns, so a grant can move to another user or relationship.
    if (op.CompareTo("update") == 0 && key.Length >= 3 && id_ute > 0 && id_rap > 0) {
        string[] wh = key.Split(':');
        cmd.CommandText = "UPDATE tc_uterap SET id_ute="+id_ute+",id_rap="+id_rap+",id_pro="+id_pro;
        // The old user and relationship ids, taken from the key, select the row to change.
        cmd.CommandText += " WHERE id_ute="+CoApp.utString2Number(wh[0])+" and id_rap="+CoApp.utString2Number(wh[1]);
        cxt.Write("info", "Aggiornamento effettuato!");
    } else if (op == "delete" && key.Length >= 3) {
        string[] wh = key.Split(':');
        cmd.CommandText = "DELETE FROM tc_uterap";
        cmd.CommandText += " WHERE id_ute="+CoApp.utString2Number(wh[0])+" and id_rap="+CoApp.utString2Number(wh[1]);
        cxt.Write("info", "Cancellazione effettuata!");
    } else if (op == "insert" && id_ute > 0 && id_rap > 0) {
        // The three ids are ints from utString2Number, so only numbers are concatenated into the
        // statement.
        cmd.CommandText = "INSERT INTO tc_uterap (id_ute, id_rap, id_pro)";
        cmd.CommandText += " VALUES ("+id_ute+","+id_rap+","+id_pro+")";
        cxt.Write("info", "Inserimento effettuato!");
    }
    try {
        // This command has no parameters, so unlike the other post_ methods there is nothing to
        // clear afterwards.
        cmd.ExecuteNonQuery();
    } catch(Exception e) {
        xml = xml + "ERRORE: " + e.ToString() + " IN " + cmd.CommandText;
        return false; }
    return true;
}

} // End of public class CoAppAcm

} // End of namespace IxroVio
