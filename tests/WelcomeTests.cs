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
	}
}
