/*
 * Drives the ana module, the patient registry, through posted requests and checks the pages along
 * with the ta_ana and ta_anadom rows. It covers the search form, listing with escaping of
 * user-entered text, the paths for an empty result, editing, and saving under its codice fiscale
 * rules. It also covers importing a patient from another domain and the patient card, whose levels
 * depend on the profile. Patients created here get fresh codici fiscali from Web.NewCf.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class AnaTests
	{
		[Fact]
		public void Search_ShowsTheForm()
		{
			string page = new Web().Post("ana", "search");
			Assert.Contains("name=\"exactcognome\"", page);
			Assert.Contains("name=\"id_comnas\"", page);
		}

		[Fact]
		public void List_FindsPatientsOfTheDomain()
		{
			string page = new Web().Post("ana", "list", "cognome=ROSS", "sesso=M");
			// The seeded patient 1, ROSSI, is found by a prefix of the surname together with the
			// sex.
			Assert.Contains("onclick='X(1)'>ROSSI</a>", page);
			Assert.Contains("RSSMRA80A01H501U", page);
			Web web = new Web();
			string cf = Web.NewCf();
			// Markup in nome and an ampersand in email must come back escaped, both in the list
			// and in the edit form.
			web.Post("ana", "save", "codicefiscale=" + cf, "cognome=MARCATO", "nome=<b>N</b>", "sesso=F", "dt_nascita=02/03/1990", "email=a&b@x.it");
			page = web.Post("ana", "list", "cognome=MARCATO");
			Assert.Contains("<td>&lt;b&gt;N&lt;/b&gt;</td>", page);
			Assert.Contains("<td>a&amp;b@x.it</td>", page);
			Assert.Contains("name=\"nome\" value=\"&lt;b&gt;N&lt;/b&gt;\"", web.Post("ana", "edit", "id_ana=" + Web.Number("SELECT id_ana FROM ta_ana WHERE codicefiscale='" + cf + "'")));
		}

		[Fact]
		public void List_WithNoResult_OffersExtendedSearchOrTheNewPatientForm()
		{
			// An exact surname with no match leads to an offer of the extended search with global
			// set to X.
			string page = new Web().Post("ana", "list", "cognome=NESSUNO", "exactcognome=S");
			Assert.Contains("Ricerca Estesa", page);
			Assert.Contains("name=\"global\" value=\"X\"", page);
			// For profile 3, no match leads to the new-patient form, with birthplace 2 already
			// filled in as MILANO.
			page = Web.WithProfile(3).Post("ana", "list", "cognome=NESSUNO", "id_comnas=2");
			Assert.Contains("Inserimento in Anagrafe", page);
			Assert.Contains("value=\"MILANO\"", page);
		}

		[Fact]
		public void Edit_ShowsThePatientWithDescriptions()
		{
			string page = new Web().Post("ana", "edit", "id_ana=1");
			Assert.Contains("value=\"RSSMRA80A01H501U\"", page);
			Assert.Contains("value=\"01/01/1980\"", page);
			Assert.Contains("id=\"ds_comnas\" value=\"ROMA\"", page);
			Assert.Contains("H501", page);
			// An unknown id_ana is reported as an error instead of an empty form.
			Assert.Contains("Codice Anagrafico Errato", Web.Error(new Web().Post("ana", "edit", "id_ana=9999")));
		}

		[Fact]
		public void Save_InsertsAndUpdatesAPatient()
		{
			Web web = new Web();
			int id = web.NewPatient("VERDI");
			Assert.True(id > 0);
			// A new patient is also linked to domain 1 in ta_anadom.
			Assert.Equal(1, Web.Number("SELECT count(*) FROM ta_anadom WHERE id_dom=1 and id_ana=" + id));
			string cf = (string)Web.Db("SELECT codicefiscale FROM ta_ana WHERE id_ana=" + id);
			string page = web.Post("ana", "save", "id_ana=" + id, "codicefiscale=" + cf, "cognome=VERDI", "nome=ANNA", "sesso=F", "dt_nascita=02/03/1990", "id_comres=2", "telefono=0212345");
			Assert.Contains("Aggiornamento effettuato", page);
			Assert.Equal("ANNA", Web.Db("SELECT nome FROM ta_ana WHERE id_ana=" + id));
			Assert.Equal(2, Web.Number("SELECT id_comres FROM ta_ana WHERE id_ana=" + id));
			Web.Db("UPDATE ta_ana SET id_capres=1 WHERE id_ana=" + id);
			// Empty telefono and id_capres fields clear the stored values to NULL.
			web.Post("ana", "save", "id_ana=" + id, "codicefiscale=" + cf, "cognome=VERDI", "nome=ANNA", "sesso=F", "dt_nascita=02/03/1990", "id_comres=2", "telefono=", "id_capres=");
			Assert.Null(Web.Db("SELECT telefono FROM ta_ana WHERE id_ana=" + id));
			Assert.Null(Web.Db("SELECT id_capres FROM ta_ana WHERE id_ana=" + id));
		}

		[Fact]
		public void Save_GivesPatientsSavedTogetherIdsOfTheirOwn()
		{
			string[] cf = new string[8];
			for (int i = 0; i < cf.Length; i++) cf[i] = Web.NewCf();
			// Eight users save eight different codici fiscali at once, and all eight rows must
			// exist.
			Web.Together(cf.Length, (user, i) => user.Post("ana", "save", "codicefiscale=" + cf[i], "cognome=INSIEME", "nome=PROVA", "sesso=F", "dt_nascita=02/03/1990"));
			Assert.Equal(cf.Length, Web.Number("SELECT count(*) FROM ta_ana WHERE codicefiscale IN ('" + string.Join("','", cf) + "')"));
		}

		[Fact]
		public void Save_RefusesChangingTheCodiceFiscaleOfASystemUser()
		{
			// Patient 1 is a system user, so a new codice fiscale is refused and the stored one
			// stays unchanged.
			string page = new Web().Post("ana", "save", "id_ana=1", "codicefiscale=XXXXXX00X00X000X", "cognome=ROSSI", "nome=MARIO", "sesso=M", "dt_nascita=01/01/1980");
			Assert.Contains("non è consentito modificare il codice fiscale", Web.Error(page).ToLower());
			Assert.Equal("RSSMRA80A01H501U", Web.Db("SELECT codicefiscale FROM ta_ana WHERE id_ana=1"));
		}

		[Fact]
		public void Save_RefusesACodiceFiscaleAlreadyInTheDomainAndImportsOneFromAnother()
		{
			Web web = new Web();
			int id = web.NewPatient("BIANCHI");
			string cf = (string)Web.Db("SELECT codicefiscale FROM ta_ana WHERE id_ana=" + id);
			// Saving another patient with a codice fiscale already present in the domain is
			// refused.
			string page = web.Post("ana", "save", "codicefiscale=" + cf, "cognome=BIANCHI", "nome=PROVA", "sesso=F", "dt_nascita=02/03/1990");
			Assert.Contains("esiste gia' nel dominio", Web.Error(page));
			// Once the patient belongs only to domain 2, the same save reuses the existing row. It
			// returns that row's id, links it to domain 1 and adds no second ta_ana row.
			Web.Db("DELETE FROM ta_anadom WHERE id_ana=" + id);
			Web.Db("INSERT INTO ta_anadom VALUES (" + id + ",2)");
			page = web.Post("ana", "save", "codicefiscale=" + cf, "cognome=BIANCHI", "nome=PROVA", "sesso=F", "dt_nascita=02/03/1990");
			Assert.Equal("", Web.Error(page));
			Assert.Contains("name=\"id_ana\" value=\"" + id + "\"", page);
			Assert.Equal(1, Web.Number("SELECT count(*) FROM ta_anadom WHERE id_dom=1 and id_ana=" + id));
			Assert.Equal(1, Web.Number("SELECT count(*) FROM ta_ana WHERE codicefiscale='" + cf + "'"));
		}

		[Fact]
		public void Import_BringsAPatientOfAnotherDomain()
		{
			Web web = new Web();
			int id = web.NewPatient("NERI");
			Web.Db("DELETE FROM ta_anadom WHERE id_ana=" + id);
			// With no domain link, the edit page carries the S flag in its script.
			Assert.Contains("if('S'=='S')", web.Post("ana", "edit", "id_ana=" + id));
			string page = web.Post("ana", "import", "id_ana=" + id);
			Assert.Equal("", Web.Error(page));
			Assert.Equal(1, Web.Number("SELECT count(*) FROM ta_anadom WHERE id_dom=1 and id_ana=" + id));
			// A second import fails because the patient is already in the domain.
			Assert.Contains("Già Nel Dominio", Web.Error(web.Post("ana", "import", "id_ana=" + id)));
		}

		[Fact]
		public void Card_ListsFascicoliAndErogazioniByLevelAndProfile()
		{
			Web web = new Web();
			int id = web.NewPatient("GIALLI");
			web.Post("fas", "save", "id_ana=" + id, "ds_fas=Fascicolo della cartella");
			// With no level given, the card is the unit's local one and lists the new fascicolo.
			string page = web.Post("ana", "card", "id_ana=" + id);
			Assert.Contains("Cartella Locale dell'Unità", page);
			Assert.Contains("Fascicolo della cartella</a>", page);
			// Level 1, the full dossier, is for administrators and is refused to profile 2. Level
			// 2, the domain-wide card, is allowed to profile 3 and refused to profile 4.
			Assert.Contains("Dossier Integrale", web.Post("ana", "card", "id_ana=" + id, "level=1"));
			Assert.Contains("solo dagli Amministratori", Web.Error(Web.WithProfile(2).Post("ana", "card", "id_ana=" + id, "level=1")));
			Assert.Contains("Cartella Globale del Dominio", Web.WithProfile(3).Post("ana", "card", "id_ana=" + id, "level=2"));
			Assert.Contains("non puo' essere richiesta dai visitatori", Web.Error(Web.WithProfile(4).Post("ana", "card", "id_ana=" + id, "level=2")));
		}
	}
}
