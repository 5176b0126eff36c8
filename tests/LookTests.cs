/*
 * Checks the look pages: search lists that filter a table by look_mask and render each hit as a
 * link calling lfOk with its id, written as lfOk(_N). The tests cover municipalities, patients,
 * activities, fiscal codes, table elements and document types enabled for a unit.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class LookTests
	{
		[Fact]
		public void Look_MunicipalitiesPatientsAndActivitiesOnTheirOwnPage()
		{
			Web web = new Web();
			// The URL form also passes fid and fds, and the page must refer to the id_comres
			// element. The mask MIL keeps MILANO and drops ROMA.
			string page = web.Get("ixrovio.aspx?_tag=look&_prm=comres&fid=id_comres&fds=ds_comres&look_mask=MIL");
			Assert.Contains("onClick='lfOk(_2)'>MILANO</a>", page);
			Assert.DoesNotContain("ROMA", page);
			Assert.Contains("<h3>Comuni di residenza</h3>", page);
			Assert.Contains("getElementById('id_comres')", page);
			Assert.Contains("lfOk(_1)'>ROMA</a>", web.Post("look", "comdom", "look_mask=RO"));
			Assert.Contains("lfOk(_1)'>ROSSI MARIO</a>", web.Post("look", "ana", "look_mask=ROSSI M"));
			Assert.Contains("lfOk(_2)'>Elettrocardiogramma</a>", web.Post("look", "att", "look_mask=Elettro"));
		}

		[Fact]
		public void Atterb_ListsTheActivitiesOfTheUnitAndRole()
		{
			// The mask "Visita" returns Visita cardiologica but not Elettrocardiogramma.
			string page = new Web().Post("look", "atterb", "look_mask=Visita");
			Assert.Contains("lfOk(_1)'>Visita cardiologica</a>", page);
			Assert.DoesNotContain("Elettrocardiogramma", page);
		}

		[Fact]
		public void Comnas_ShowsTheFiscalCode()
		{
			string page = new Web().Post("look", "comnas", "look_mask=MI");
			Assert.Contains("MILANO</a></td><td>F205</td>", page);
		}

		[Fact]
		public void Elem_ListsTheElementsOfATable()
		{
			Web web = new Web();
			// ds_mask filters on the description, so "ato" keeps Patologico and drops Normale. An
			// unknown cd_tab is an error.
			string page = web.Post("look", "elem", "cd_tab=ESITO", "ds_mask=ato");
			Assert.Contains("Esito della visita", page);
			Assert.Contains("Patologico</a></td><td>P</td><td>da controllare</td>", page);
			Assert.DoesNotContain("Normale", page);
			Assert.Contains("Parametro TAB non corretto", Web.Error(web.Post("look", "elem", "cd_tab=NESSUNA")));
		}

		[Fact]
		public void Dcb_ListsTheDocumentTypesOfTheUnit()
		{
			Web web = new Web();
			int tpdoc = DocTests.NewType(web, "Tipo per la ricerca");
			// The type is enabled twice, once with an empty ATT and once with ATT=2. dcbf lists
			// it, and dcbe lists it for activity 2 but not for activity 1.
			web.Post("cfg", "untdcb", Web.Edit("insert", "", "TPD=" + tpdoc, "ATT="));
			web.Post("cfg", "untdcb", Web.Edit("insert", "", "TPD=" + tpdoc, "ATT=2"));
			Assert.Contains("lfOk(_" + tpdoc + ")'>Tipo per la ricerca</a>", web.Post("look", "dcbf"));
			Assert.Contains("lfOk(_" + tpdoc + ")'>Tipo per la ricerca</a>", web.Post("look", "dcbe", "id_att=2"));
			Assert.DoesNotContain("Tipo per la ricerca", web.Post("look", "dcbe", "id_att=1"));
		}
	}
}
