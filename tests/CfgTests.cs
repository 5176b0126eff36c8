/*
 * Checks the cfg module's configuration pages, and the sys module's log, session and request
 * pages, through posted requests. CfgTests insert, update and delete domains, users, units and
 * resources, the services and document types of a unit, and the links between users, units,
 * resources and applications, reading the tables back to confirm each change. They also check that
 * menus shrink for profile 3 and that malformed edits are refused. SysTests post a welcome start
 * with a missing root to produce log entries, and open several clients to check the session and
 * request lists.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class CfgTests
	{
		[Fact]
		public void Menus_DependOnTheProfile()
		{
			Web admin = new Web();
			// The administrator sees the document-type entry, domains and user-unit links across
			// the three menus.
			Assert.Contains("onclick=\"fSubmit(frm,'doc','tpdoc')\">Tipi di Documentazione XML</a>", admin.Post("cfg", "menuh"));
			Assert.Contains("Domini</a>", admin.Post("cfg", "menus"));
			Assert.Contains("Utenti/Unità</a>", admin.Post("cfg", "menua"));
			Web user = Web.WithProfile(3);
			// Profile 3 gets a user-profile heading and the services entry, but no document types
			// and no user management.
			string page = user.Post("cfg", "menuh");
			Assert.Contains("<h3>Profilo Utente</h3>", page);
			Assert.Contains("Prestazioni Erogabili</a>", page);
			Assert.DoesNotContain("Tipi di Documentazione", page);
			Assert.DoesNotContain("Utenti", user.Post("cfg", "menus"));
		}

		[Fact]
		public void Unterb_InsertsUpdatesAndDeletesTheServicesOfTheUnit()
		{
			Web web = new Web();
			// ATT=2 is shown through its resource @ unit description, and the new row carries its
			// id in data-k.
			string page = web.Post("cfg", "unterb", Web.Edit("insert", "", "ATT=2", "TPCTR=SSN", "BRKR=1", "VAL=20", "WTM=5"));
			Assert.Contains("Medico cardiologo @ Ambulatorio di Cardiologia", page);
			int id = Web.Number("SELECT MAX(id_erb) FROM tp_erb");
			Assert.Contains("<tr class=\"p\" data-k=\"" + id + "\"", page);
			// VAL is stored in the durata column, so 25 is what the update leaves there.
			web.Post("cfg", "unterb", Web.Edit("update", "" + id, "ATT=2", "TPCTR=LP", "BRKR=1", "VAL=25", "WTM=3"));
			Assert.Equal(25, Web.Number("SELECT durata FROM tp_erb WHERE id_erb=" + id));
			web.Post("cfg", "unterb", Web.Edit("delete", "" + id, "ATT=2", "TPCTR=LP", "BRKR=1", "VAL=25", "WTM=3"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM tp_erb WHERE id_erb=" + id));
		}

		[Fact]
		public void InvalidEdit_IsReported()
		{
			Web web = new Web();
			// A truncated edit document and a domain insert missing its code are both reported as
			// invalid operations.
			Assert.Contains("Operazione richiesta non valida", web.Post("cfg", "dom", "xml=<edit op='insert'>"));
			Assert.Contains("Operazione richiesta non valida", web.Post("cfg", "dom", Web.Edit("insert", "", "ID_DOM=0", "DS_DOM=Senza codice")));
		}

		[Fact]
		public void Untdcb_InsertsTheDocumentTypesOfTheUnit()
		{
			Web web = new Web();
			int tpdoc = DocTests.NewType(web, "Tipo della unita");
			string page = web.Post("cfg", "untdcb", Web.Edit("insert", "", "TPD=" + tpdoc, "ATT=1"));
			Assert.Contains("Inserimento effettuato", page);
			int id = Web.Number("SELECT MAX(id_dcb) FROM td_dcb");
			// Replace brings the title and data-id attributes into one order, so the check does
			// not depend on which of them the page writes first.
			Assert.Contains("<td data-id=\"1\" title=\"\">1</td><td title=\"\">Visita cardiologica</td>", page.Replace("<td title=\"\" data-id=\"1\">", "<td data-id=\"1\" title=\"\">"));
			web.Post("cfg", "untdcb", Web.Edit("delete", "" + id, "TPD=" + tpdoc, "ATT=1"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM td_dcb WHERE id_dcb=" + id));
		}

		[Fact]
		public void Dom_InsertsUpdatesAndDeletesADomain()
		{
			Web web = new Web();
			// Domain 7 is inserted, renamed and deleted by its explicit key. An entity-encoded
			// name for domain 8 must come back encoded, and domain 8 is then removed.
			web.Post("cfg", "dom", Web.Edit("insert", "", "ID_DOM=7", "DS_DOM=Dominio sette"));
			Assert.Equal("Dominio sette", Web.Db("SELECT ds_dom FROM ts_dom WHERE id_dom=7"));
			web.Post("cfg", "dom", Web.Edit("update", "7", "ID_DOM=7", "DS_DOM=Dominio 7"));
			Assert.Equal("Dominio 7", Web.Db("SELECT ds_dom FROM ts_dom WHERE id_dom=7"));
			web.Post("cfg", "dom", Web.Edit("delete", "7", "ID_DOM=7", "DS_DOM="));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM ts_dom WHERE id_dom=7"));
			Assert.Contains("<td title=\"\">Dominio &amp; otto</td>", web.Post("cfg", "dom", Web.Edit("insert", "", "ID_DOM=8", "DS_DOM=Dominio &amp; otto")));
			web.Post("cfg", "dom", Web.Edit("delete", "8", "ID_DOM=8", "DS_DOM="));
		}

		[Fact]
		public void Ute_InsertsAUserInTheChosenDomain()
		{
			Web web = new Web();
			int ana = web.NewPatient("NUOVOUTENTE");
			// The page shows the new user as NUOVOUTENTE PROVA and closes its option list.
			string page = web.Post("cfg", "ute", "dom=1", Web.Edit("insert", "", "ID_ANA=" + ana, "NOTA=nuovo"));
			Assert.Contains("NUOVOUTENTE PROVA", page);
			Assert.Contains("</option>\n</SELECT>", page);
			int ute = Web.Number("SELECT id_ute FROM ts_ute WHERE id_ana=" + ana);
			web.Post("cfg", "ute", Web.Edit("update", "" + ute, "ID_ANA=" + ana, "NOTA=cambiata"));
			Assert.Equal("cambiata", Web.Db("SELECT nota FROM ts_ute WHERE id_ute=" + ute));
			web.Post("cfg", "ute", Web.Edit("delete", "" + ute, "ID_ANA=" + ana, "NOTA="));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM ts_ute WHERE id_ute=" + ute));
		}

		[Fact]
		public void Unt_InsertsAndUpdatesAUnit()
		{
			Web web = new Web();
			// A unit is inserted with ID_UNT=0, and its id is read back as the highest id_unt.
			string page = web.Post("cfg", "unt", Web.Edit("insert", "", "ID_UNT=0", "DS_UNT=Radiologia", "CD_UNT=RAD", "TG_TPUNT=AMB", "ID_GER=1", "IND=", "TEL=", "EM="));
			Assert.Contains("<td title=\"\">Radiologia</td>", page);
			int id = Web.Number("SELECT MAX(id_unt) FROM ts_unt");
			web.Post("cfg", "unt", Web.Edit("update", "" + id, "ID_UNT=" + id, "DS_UNT=Radiologia", "CD_UNT=RX", "TG_TPUNT=AMB", "ID_GER=1", "IND=Via Po", "TEL=", "EM="));
			Assert.Equal("RX", Web.Db("SELECT cd_unt FROM ts_unt WHERE id_unt=" + id));
			// A renamed unit appears in the info module's list and in untris, with the ampersand
			// kept encoded.
			Assert.Contains("Radiologia</option>", web.Post("info", "main", "id_unt=1"));
			web.Post("cfg", "unt", Web.Edit("update", "" + id, "ID_UNT=" + id, "DS_UNT=Radiologia &amp; Eco", "CD_UNT=RX", "TG_TPUNT=AMB", "ID_GER=1", "IND=", "TEL=", "EM="));
			Assert.Contains("Radiologia &amp; Eco</option>", web.Post("cfg", "untris"));
		}

		[Fact]
		public void Ris_InsertsAResource()
		{
			Web web = new Web();
			web.Post("cfg", "ris", Web.Edit("insert", "", "ID_RIS=0", "DS_RIS=Infermiere", "CD_RIS=INF"));
			Assert.Equal("INF", Web.Db("SELECT cd_ris FROM ts_ris WHERE ds_ris='Infermiere'"));
		}

		[Fact]
		public void Unt_And_Ris_GiveRowsInsertedTogetherIdsOfTheirOwn()
		{
			int unt = Web.Number("SELECT count(*) FROM ts_unt"), ris = Web.Number("SELECT count(*) FROM ts_ris");
			// Six concurrent inserts into each table must each add exactly six rows.
			Web.Together(6, (user, i) => user.Post("cfg", "unt", Web.Edit("insert", "", "ID_UNT=0", "DS_UNT=Insieme", "CD_UNT=INS", "TG_TPUNT=AMB", "ID_GER=1", "IND=", "TEL=", "EM=")));
			Web.Together(6, (user, i) => user.Post("cfg", "ris", Web.Edit("insert", "", "ID_RIS=0", "DS_RIS=Insieme", "CD_RIS=INS")));
			Assert.Equal(unt + 6, Web.Number("SELECT count(*) FROM ts_unt"));
			Assert.Equal(ris + 6, Web.Number("SELECT count(*) FROM ts_ris"));
		}

		[Fact]
		public void Untris_Uteris_Uteunt_ManageTheAssociations()
		{
			Web web = new Web();
			web.Post("cfg", "ris", Web.Edit("insert", "", "ID_RIS=0", "DS_RIS=Tecnico", "CD_RIS=TEC"));
			int ris = Web.Number("SELECT MAX(id_ris) FROM ts_ris");
			// Link rows use a compound key, written as unit:resource or user:resource.
			web.Post("cfg", "untris", Web.Edit("insert", "", "UNT=1", "RIS=" + ris, "PRO=3"));
			Assert.Equal(3, Web.Number("SELECT id_pro FROM ts_untris WHERE id_unt=1 and id_ris=" + ris));
			web.Post("cfg", "untris", Web.Edit("update", "1:" + ris, "UNT=1", "RIS=" + ris, "PRO=2"));
			Assert.Equal(2, Web.Number("SELECT id_pro FROM ts_untris WHERE id_unt=1 and id_ris=" + ris));
			web.Post("cfg", "uteris", Web.Edit("insert", "", "UTE=1", "RIS=" + ris, "PRO=2"));
			// Once user 1 is linked to the new resource, the welcome home page offers it, because
			// that list takes resources linked to both the user and the session's unit.
			Assert.Contains("Tecnico</option>", web.Post("welcome", ""));
			web.Post("cfg", "uteris", Web.Edit("delete", "1:" + ris, "UTE=1", "RIS=" + ris, "PRO=2"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM ts_uteris WHERE id_ute=1 and id_ris=" + ris));
			web.Post("cfg", "uteunt", Web.Edit("update", "1:1", "UTE=1", "UNT=1", "PRO=1"));
			// The attribute order in the page is normalised before looking for data-id 1.
			Assert.Contains("<td data-id=\"1\"", web.Post("cfg", "uteunt").Replace("title=\"\" data-id", "data-id"));
		}

		[Fact]
		public void Utes_And_Uteauth_ShowAndChangeTheAuthorisations()
		{
			Web web = new Web();
			string page = web.Post("cfg", "utes");
			// The user list links each user id to lfAuth and shows the seeded codice fiscale.
			Assert.Contains("onclick='lfAuth(\"1\")'>1</a>", page);
			Assert.Contains("RSSMRA80A01H501U", page);
			Web other = Web.WithProfile(3);
			int ute = Web.Number("SELECT MAX(id_ute) FROM ts_ute");
			Web.Db("UPDATE ts_ute SET nota=NULL WHERE id_ute=" + ute);
			Web.WithProfile(4);
			// A note holding markup must appear escaped in the user list.
			Web.Db("UPDATE ts_ute SET nota='<b>nota</b>' WHERE id_ute=" + Web.Number("SELECT MAX(id_ute) FROM ts_ute"));
			page = web.Post("cfg", "utes");
			Assert.Contains("onclick='lfAuth(\"" + ute + "\")'", page);
			Assert.Contains("<td>&lt;b&gt;nota&lt;/b&gt;</td>", page);
			// Authorisation keys are written as user:application. Application 60 is removed, and
			// application 55 is set to profile 4.
			web.Post("cfg", "uteauth", "id_ute=" + ute, Web.Edit("delete", ute + ":60", "APP=60", "PRO=3"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM ts_auth WHERE id_app=60 and id_ute=" + ute));
			page = web.Post("cfg", "uteauth", "id_ute=" + ute, Web.Edit("update", ute + ":55", "APP=55", "PRO=4"));
			Assert.Contains("<h3>PROFILO UTENTE</h3>", page);
			Assert.Equal(4, Web.Number("SELECT id_pro FROM ts_auth WHERE id_app=55 and id_ute=" + ute));
			// Without id_ute, the page reports that the user code is missing.
			Assert.Contains("Codice Utente Non Specificato", Web.Error(web.Post("cfg", "uteauth")));
		}
	}

	public class SysTests
	{
		[Fact]
		public void Log_ShowsAndDeletesEntries()
		{
			Web web = new Web();
			// start_id without start_root makes exec_start fail, and that failure must leave a log
			// entry carrying the missing-parameters message.
			web.Post("welcome", "start", "start_id=40");
			int id = Web.Number("SELECT MAX(id_log) FROM tl_log");
			string page = web.Post("sys", "log");
			Assert.Contains("onclick='X(\"" + id + "\"", page);
			Assert.Contains("Mancano i parametri obbligatori", page);
			// A dt_stop in 2020 hides the new entry. Deleting the entry works once, and a second
			// delete reports it as not found.
			Assert.DoesNotContain("X(\"" + id + "\"", web.Post("sys", "log", "dt_stop=01/01/2020"));
			Assert.Contains("Registrazione LOG # " + id + " eliminata!", web.Post("sys", "logdel", "id_log=" + id));
			Assert.Contains("non trovata!", web.Post("sys", "logdel", "id_log=" + id));
		}

		[Fact]
		public void Log_KeepsEveryEntryOfRequestsMadeTogether()
		{
			int before = Web.Number("SELECT count(*) FROM tl_log");
			// Eight concurrent failed starts must add exactly eight log rows.
			Web.Together(8, (user, i) => user.Post("welcome", "start", "start_id=40"));
			Assert.Equal(before + 8, Web.Number("SELECT count(*) FROM tl_log"));
		}

		[Fact]
		public void Ses_ListsSessionsAndRefusesDeletingTheCurrentOne()
		{
			Web old = new Web();
			// The 16-letter session tag is read from each new client's home page.
			string sid = System.Text.RegularExpressions.Regex.Match(old.Post("", ""), "Sessione ([A-Z]{16})").Groups[1].Value;
			Web web = new Web();
			string mine = System.Text.RegularExpressions.Regex.Match(web.Post("", ""), "Sessione ([A-Z]{16})").Groups[1].Value;
			Assert.Contains(">" + sid + "</a>", web.Post("sys", "ses"));
			// The current session cannot be deleted. Another one can, and its ts_req rows are
			// removed with it.
			Assert.Contains("sessione CORRENTE", Web.Error(web.Post("sys", "sesdel", "tg_ses=" + mine)));
			Assert.Contains("Registrazione SES # " + sid + " eliminata, assieme a", web.Post("sys", "sesdel", "tg_ses=" + sid));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM ts_req WHERE tg_ses='" + sid + "'"));
		}

		[Fact]
		public void Req_ListsTheRequestsOfASession()
		{
			Web web = new Web();
			// The current session's request list includes the info main request, shown by its
			// title.
			web.Post("info", "main");
			string page = web.Post("sys", "req");
			Assert.Contains("(sessione corrente)", page);
			Assert.Contains("'#400'>Informazioni sui servizi</td>", page);
			Web other = new Web();
			string sid = System.Text.RegularExpressions.Regex.Match(other.Post("", ""), "Sessione ([A-Z]{16})").Groups[1].Value;
			// Another session's list shows only its own welcome request and not this client's info
			// request.
			page = web.Post("sys", "req", "tg_ses=" + sid);
			Assert.DoesNotContain("(sessione corrente)", page);
			Assert.Contains("<td>welcome</td>", page);
			Assert.DoesNotContain("Informazioni sui servizi", page);
		}
	}
}
