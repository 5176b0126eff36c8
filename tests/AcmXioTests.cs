/*
 * Exercises the acm and xio modules through requests posted by the Web test helper, checking both
 * the returned pages and the database rows. The acm tests create an account with NewAccount, then
 * insert, update, delete and bulk-load its movements. They cover balances, the 250-row cap, CSV
 * loading and the refusals for profile 3. The xio tests define operations with a required profile
 * and SQL text, then check which profile sees and may run each one. Several tests post from many
 * users at once to check that every concurrent insert adds its own row.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class AcmTests
	{
		/// <summary>Un rapporto contabile nuovo, con i diritti dell'amministratore; ne rende l'id.</summary>
		static int NewAccount(Web web, string ds)
		{
			// The account is inserted with ID_RAP=0 and its id is read back as the highest id_rap.
			// User 1 is then given profile 1 on it, so the later movement edits are allowed.
			web.Post("acm", "rap", Web.Edit("insert", "", "ID_RAP=0", "DS_RAP=" + ds, "CD_RAP=C1"));
			int rap = Web.Number("SELECT MAX(id_rap) FROM tc_rap");
			web.Post("acm", "uterap", Web.Edit("insert", "", "UTE=1", "RAP=" + rap, "PRO=1"));
			return rap;
		}

		/// <summary>
		/// Builds one movement edit that uses the same date as both operation date and value date.
		/// k serves as both the edit key and ID_MOV, and is empty for an insert.
		/// </summary>
		static string Mov(string op, string k, string dt, string importo, string des)
		{
			return Web.Edit(op, k, "ID_MOV=" + k, "DT_OPE=" + dt, "DT_VAL=" + dt, "IMPORTO=" + importo, "CONTO=CASSA", "RIF=r1", "DES=" + des, "FL_OK=");
		}

		[Fact]
		public void Menu_DependsOnTheProfile()
		{
			Assert.Contains("Utenti/Rapporti</a>", new Web().Post("acm", "menu"));
			// Profile 3 gets the movements entry but no link for managing accounts.
			string page = Web.WithProfile(3).Post("acm", "menu");
			Assert.Contains("Movimenti</a>", page);
			Assert.DoesNotContain("Rapporti</a>", page);
		}

		[Fact]
		public void Rap_And_Uterap_DefineAccountsAndRights()
		{
			Web web = new Web();
			int rap = NewAccount(web, "Conto corrente");
			Assert.Contains("<td title=\"\">Conto corrente</td>", web.Post("acm", "rap"));
			web.Post("acm", "rap", Web.Edit("update", "" + rap, "ID_RAP=" + rap, "DS_RAP=Conto cassa", "CD_RAP=C2"));
			Assert.Equal("Conto cassa", Web.Db("SELECT ds_rap FROM tc_rap WHERE id_rap=" + rap));
			Assert.Contains("Conto cassa</td>", web.Post("acm", "uterap"));
			Assert.Equal(1, Web.Number("SELECT id_pro FROM tc_uterap WHERE id_ute=1 and id_rap=" + rap));
		}

		[Fact]
		public void Movs_EditsMovementsOnlyOnAnAccountWithRights()
		{
			Web web = new Web();
			int rap = NewAccount(web, "Conto movimenti");
			// The amount uses a decimal comma. The reply must confirm the insert, list the row and
			// close its option list.
			string page = web.Post("acm", "movs", "rap=" + rap, Mov("insert", "", "10/03/2026", "100,5", "Versamento"));
			Assert.Contains("Inserimento effettuato", page);
			Assert.Contains("<td title=\"\">Versamento</td>", page);
			Assert.Contains("</option>\n</SELECT>", page);
			web.Post("acm", "movs", "rap=" + rap, Mov("insert", "", "11/03/2026", "-20", "Prelievo"));
			// Within March, 100,5 and -20 give two movements, with 80,5 as both the partial and
			// the total balance.
			page = web.Post("acm", "movs", "rap=" + rap, "dtip=01/03/2026", "dtfp=31/03/2026", "saldo=S");
			Assert.Contains("2 movimenti trovati", page);
			Assert.Contains("Saldo parziale 80,5 - Saldo totale 80,5", page);
			// Key 2 is the second movement of this new account, so the update and the delete hit
			// the withdrawal and leave one row.
			web.Post("acm", "movs", "rap=" + rap, Mov("update", "2", "11/03/2026", "-30", "Prelievo"));
			Assert.Equal(-30.0, (double)Web.Db("SELECT importo FROM tc_mov WHERE id_rap=" + rap + " and id_mov=2"));
			web.Post("acm", "movs", "rap=" + rap, Mov("delete", "2", "11/03/2026", "-30", "Prelievo"));
			Assert.Equal(1, Web.Number("SELECT count(*) FROM tc_mov WHERE id_rap=" + rap));
			// The description is posted already entity-encoded and must come back in the table
			// cell encoded the same way.
			Assert.Contains("<td title=\"\">Nota &lt;b&gt; &amp; saldo</td>", web.Post("acm", "movs", "rap=" + rap, Mov("insert", "", "13/03/2026", "0", "Nota &lt;b&gt; &amp; saldo")));
			// An empty DT_VAL makes the edit invalid, and no row is written.
			page = web.Post("acm", "movs", "rap=" + rap, Web.Edit("insert", "", "ID_MOV=", "DT_OPE=14/03/2026", "DT_VAL=", "IMPORTO=1", "CONTO=CASSA", "RIF=", "DES=Senza valuta", "FL_OK="));
			Assert.Contains("Operazione richiesta non valida", page);
			Assert.Equal(0, Web.Number("SELECT count(*) FROM tc_mov WHERE des='Senza valuta'"));
			// Profile 3 has no rights on this account, so the insert is refused and nothing is
			// stored.
			page = Web.WithProfile(3).Post("acm", "movs", "rap=" + rap, Mov("insert", "", "12/03/2026", "1", "Abusivo"));
			Assert.Contains("diritti sufficienti", page);
			Assert.Equal(0, Web.Number("SELECT count(*) FROM tc_mov WHERE des='Abusivo'"));
		}

		[Fact]
		public void Rap_And_Movs_GiveRowsInsertedTogetherIdsOfTheirOwn()
		{
			int before = Web.Number("SELECT count(*) FROM tc_rap");
			// Six users post at the same time, each with its own CD_RAP. Exactly six new rows show
			// that no insert was lost to a shared id.
			Web.Together(6, (user, i) => user.Post("acm", "rap", Web.Edit("insert", "", "ID_RAP=0", "DS_RAP=Insieme", "CD_RAP=C" + i)));
			Assert.Equal(before + 6, Web.Number("SELECT count(*) FROM tc_rap"));
			int rap = NewAccount(new Web(), "Conto insieme");
			Web.Together(6, (user, i) => user.Post("acm", "movs", "rap=" + rap, Mov("insert", "", "10/03/2026", "1", "Insieme")));
			Assert.Equal(6, Web.Number("SELECT count(*) FROM tc_mov WHERE id_rap=" + rap));
		}

		[Fact]
		public void Movs_SaysMoreFollowOnlyPastThe250Shown()
		{
			Web web = new Web();
			int rap = NewAccount(web, "Conto pieno");
			// Exactly 250 April movements, with ids 1 to 250 taken from a sequence table, fill the
			// list without the more-follows note. A 251st row makes the note appear.
			Web.Db("INSERT INTO tc_mov (id_rap, id_mov, dt_ope, dt_val, importo, conto) SELECT " + rap + ", seq, '2026-04-01', '2026-04-01', 1, 'CASSA' FROM seq_1_to_250");
			Assert.Contains("<h3>250 movimenti trovati</h3>", web.Post("acm", "movs", "rap=" + rap, "dtip=01/04/2026", "dtfp=30/04/2026"));
			Web.Db("INSERT INTO tc_mov (id_rap, id_mov, dt_ope, dt_val, importo, conto) VALUES (" + rap + ", 251, '2026-04-02', '2026-04-02', 1, 'CASSA')");
			Assert.Contains("<h3>250 movimenti trovati (segue...)</h3>", web.Post("acm", "movs", "rap=" + rap, "dtip=01/04/2026", "dtfp=30/04/2026"));
		}

		[Fact]
		public void Load_AddsTheMovementsOfACsvFileSkippingDuplicatesAndBadRows()
		{
			Web web = new Web();
			int rap = NewAccount(web, "Conto da file");
			web.Post("acm", "movs", "rap=" + rap, Mov("insert", "", "02/04/2026", "-12,5", "Bolletta"));
			// A header plus four rows. Row 1 is new, row 2 repeats the Bolletta movement already
			// inserted, row 3 has only six fields, and row 4 is new. That gives 2 added, 1
			// discarded and 1 duplicate, for 3 rows in total and a sum of -12,50 + 1500 - 7,25 =
			// 1480,25.
			string csv = "\"a\";\"b\";\"data\";\"valuta\";\"importo\";\"f\";\"descrizione\";\"h\"\n"
				+ "\"1\";\"x\";\"01/04/2026\";\"01/04/2026\";\"1500.00\";\"\";\"Stipendio\";\"\"\n"
				+ "\"2\";\"x\";\"02/04/2026\";\"02/04/2026\";\"-12.50\";\"\";\"Bolletta\";\"\"\n"
				+ "\"3\";\"x\";\"03/04/2026\";\"03/04/2026\";\"-40.00\";\"Spesa\"\n"
				+ "\"4\";\"x\";\"04/04/2026\";\"04/04/2026\";\"-7.25\";\"\";\"Caffe\";\"\"\n";
			string page = web.Post("acm", "load", "rap=" + rap, "@csv=estratto.csv:" + csv);
			Assert.Contains("Elaborazione del file estratto.csv", page);
			Assert.Contains("2 movimenti aggiunti (1 righe scartate) (1 movimenti duplicati)", page);
			Assert.Equal(3, Web.Number("SELECT count(*) FROM tc_mov WHERE id_rap=" + rap));
			Assert.Equal(1480.25, (double)Web.Db("SELECT sum(importo) FROM tc_mov WHERE id_rap=" + rap), 2);
			// 01/04/2026, the earliest date in the file, must appear as a form value.
			Assert.Contains("value=\"01/04/2026\"", page);
			// An upload with neither a file name nor content asks the user to choose a file.
			Assert.Contains("Selezionare un file da caricare!", web.Post("acm", "load", "rap=" + rap, "@csv=:"));
			// Profile 3 is refused even with the dates moved to 2027, where no row would be a
			// duplicate, and the count stays at 3.
			Assert.Contains("diritti sufficienti", Web.WithProfile(3).Post("acm", "load", "rap=" + rap, "@csv=estratto.csv:" + csv.Replace("2026", "2027")));
			Assert.Equal(3, Web.Number("SELECT count(*) FROM tc_mov WHERE id_rap=" + rap));
			// A line without the expected columns makes the whole file invalid.
			Assert.Contains("Formato del file non valido", web.Post("acm", "load", "rap=" + rap, "@csv=altro.csv:una;riga\n"));
		}
	}

	public class XioTests
	{
		/// <summary>
		/// Builds an operation insert for unit 0 in mode S. ds is the description, pro the required
		/// profile and value the SQL.
		/// </summary>
		static string Op(string ds, int pro, string value)
		{
			return Web.Edit("insert", "", "DS=" + ds, "UNT=0", "PRO=" + pro, "MODE=S", "PARAM=", "TARGET=", "VALUE=" + value);
		}

		[Fact]
		public void Menu_DependsOnTheProfile()
		{
			Assert.Contains("Definizioni</a>", new Web().Post("xio", "menu"));
			string page = Web.WithProfile(3).Post("xio", "menu");
			Assert.Contains("Operazioni autorizzate</a>", page);
			Assert.DoesNotContain("Definizioni", page);
		}

		[Fact]
		public void Ioop_And_List_DefineAndOfferTheOperations()
		{
			Web web = new Web();
			string page = web.Post("xio", "ioop", Op("Elenco delle attivita", 3, "SELECT id_att, ds_att FROM tp_att ORDER BY 1"));
			Assert.Contains("Inserimento effettuato", page);
			int id = Web.Number("SELECT MAX(id_ioop) FROM tx_ioop");
			Assert.Contains("<td title=\"\">Elenco delle attivita</td>", page);
			// Profile 3 is offered the new operation, which appears in the list link by its id.
			Assert.Contains("onclick='X(\"" + id + "\")'", Web.WithProfile(3).Post("xio", "list"));
			// The description and the SQL are both posted entity-encoded and must come back
			// encoded, in the definition table and in the list alike.
			page = web.Post("xio", "ioop", Op("Attivita &lt;b&gt;brevi&lt;/b&gt;", 3, "SELECT id_att FROM tp_att WHERE id_att &lt; 5"));
			Assert.Contains("<td title=\"\">SELECT id_att FROM tp_att WHERE id_att &lt; 5</td>", page);
			Assert.Contains("<td>Attivita &lt;b&gt;brevi&lt;/b&gt;</td>", Web.WithProfile(3).Post("xio", "list"));
			// An operation that requires profile 1 is hidden from profile 3.
			web.Post("xio", "ioop", Op("Solo amministratori", 1, "SELECT 1"));
			Assert.DoesNotContain("Solo amministratori", Web.WithProfile(3).Post("xio", "list"));
		}

		[Fact]
		public void Ioop_GivesOperationsInsertedTogetherIdsOfTheirOwn()
		{
			int before = Web.Number("SELECT count(*) FROM tx_ioop");
			// Eight concurrent inserts must add exactly eight operations.
			Web.Together(8, (user, i) => user.Post("xio", "ioop", Op("Insieme", 3, "SELECT " + i)));
			Assert.Equal(before + 8, Web.Number("SELECT count(*) FROM tx_ioop"));
		}

		[Fact]
		public void Run_ShowsTheRowsReadOrChangedAndRefusesAnOperationNotOffered()
		{
			Web web = new Web();
			web.Post("xio", "ioop", Op("Attivita", 3, "SELECT id_att, ds_att FROM tp_att ORDER BY 1"));
			int read = Web.Number("SELECT MAX(id_ioop) FROM tx_ioop");
			// The write operation needs profile 1 and inserts one domain, so running it reports
			// one changed row.
			web.Post("xio", "ioop", Op("Nuovo dominio", 1, "INSERT INTO ts_dom (id_dom, ds_dom) SELECT MAX(id_dom)+1, 'Da operazione' FROM ts_dom"));
			int write = Web.Number("SELECT MAX(id_ioop) FROM tx_ioop");
			string page = web.Post("xio", "run", "id_ioop=" + read);
			Assert.Contains("<h3>Attivita</h3>", page);
			// The read operation lists the two seeded activities, with the column names as
			// headers.
			Assert.Contains("2 righe lette", page);
			Assert.Contains("<td>ds_att</td>", page);
			Assert.Contains("<td>Elettrocardiogramma</td>", page);
			Assert.Contains("1 righe modificate", web.Post("xio", "run", "id_ioop=" + write));
			// Profile 3 is not offered the write operation, and running it by id is refused.
			Assert.Contains("non e' eseguibile in questo contesto", Web.Error(Web.WithProfile(3).Post("xio", "run", "id_ioop=" + write)));
		}
	}
}
