using Xunit;

namespace IxroVio.Tests
{
	public class WelcomeTests
	{
		[Fact]
		public void Home_ShowsApplicationsUnitAndRole()
		{
			string page = new Web().Post("", "");
			Assert.Contains("Benvenuto MARIO ROSSI", page);
			Assert.Contains("value='50:svc'", page);
			Assert.Contains("Ambulatorio di Cardiologia</option>", page);
			Assert.Contains("Medico cardiologo</option>", page);
		}

		[Fact]
		public void UnknownCodiceFiscale_IsRefused()
		{
			string page = new Web("XXXXXX00X00X000X").Post("", "");
			Assert.Contains("non e' autorizzato ad accedere in IxroVio", Web.Error(page));
		}

		[Fact]
		public void UnknownRequest_IsRefusedShowingItAsText()
		{
			string page = new Web().Post("<b>x</b>", "");
			// The unknown request is echoed HTML-encoded with a trailing slash, so markup shows as
			// text.
			Assert.Contains("(&lt;b&gt;x&lt;/b&gt;/) non risulta fra quelle autorizzate", Web.Error(page));
		}

		[Fact]
		public void Start_OpensTheApplicationWithItsMenuBar()
		{
			Web web = new Web();
			string page = web.Post("welcome", "start", "start_id=40", "start_root=cfg");
			Assert.Equal("", Web.Error(page));
			Assert.Contains("<h2>Configurazione - Home IxroVio</h2>", page);
			Assert.Contains("fSubmit(frm,'cfg','menua')", page);
			// Same session without start_root is refused as missing mandatory parameters.
			Assert.Contains("Mancano i parametri obbligatori", Web.Error(web.Post("welcome", "start", "start_id=40")));
		}

		[Fact]
		public void WorkOptions_ListUnitsRolesAndContracts()
		{
			string page = new Web().Post("welcome", "woedit");
			Assert.Contains("Impostazioni di Lavoro", page);
			Assert.Contains("Servizio Sanitario Nazionale (SSN)</option>", page);
		}

		[Fact]
		public void WorkOptionsSave_SetsContractAndActivityAndRefusesForeignUnitOrRole()
		{
			Web web = new Web();
			// Both saves share one session, so the second page must still show the contract chosen
			// first.
			web.Post("welcome", "wosave", "what=ctr", "id_ctr=2", "from=woedit");
			string page = web.Post("welcome", "wosave", "what=att", "id_att=2", "from=woedit");
			Assert.Contains("<option value='2' selected='1'>Libera professione (LP)</option>", page);
			Assert.Contains("value=\"Elettrocardiogramma\"", page);
			// Unit or resource 99 is not offered to this user and must be refused.
			Assert.Contains("Unità specificata non valida", Web.Error(web.Post("welcome", "wosave", "what=unt", "id_unt=99", "from=welcome")));
			Assert.Contains("Risorsa specificata non valida", Web.Error(web.Post("welcome", "wosave", "what=ris", "id_ris=99", "from=welcome")));
			Assert.Contains("Parametro WHAT non valido", Web.Error(web.Post("welcome", "wosave", "what=xyz", "from=welcome")));
			page = web.Post("welcome", "wosave", "what=unt", "id_unt=1", "from=welcome");
			Assert.Contains("Benvenuto", page);
		}

		[Fact]
		public void Logout_ClosesTheSession()
		{
			Web web = new Web();
			// The session id is the 16 uppercase letters after "Sessione" on the home page, so it
			// must be read before logout.
			string sid = System.Text.RegularExpressions.Regex.Match(web.Post("", ""), "Sessione ([A-Z]{16})").Groups[1].Value;
			string page = web.Post("welcome", "logout");
			Assert.Contains("e' terminata", page);
			// Logout must stamp dt_stop on that session's row; a count of 1 proves it was closed.
			Assert.Equal(1, Web.Number("SELECT count(*) FROM ts_ses WHERE dt_stop IS NOT NULL AND tg_ses='" + sid + "'"));
		}
	}
}
