using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVio.Tests
{
	/// <summary>Un utente con il suo browser: accede con il servizio sostitutivo e invia i form del programma.</summary>
	public class Web
	{
		/// <summary>
		/// IXROVIO_URL overrides the address of the running application.
		/// </summary>
		public static readonly string Url = Environment.GetEnvironmentVariable("IXROVIO_URL") ?? "http://127.0.0.1:8080/";
		public const string Admin = "RSSMRA80A01H501U";
		readonly HttpClient http;

		public Web(string codicefiscale = Admin)
		{
			// The cookie container keeps the session cookie set by login, so every Web is a
			// separate logged-in user.
			http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Url) };
			Send(new HttpRequestMessage(HttpMethod.Post, "stubs/login.aspx") {
				Content = new FormUrlEncodedContent(new Dictionary<string, string> { { "nome", "Prova" }, { "codicefiscale", codicefiscale } }) });
		}

		string Send(HttpRequestMessage req)
		{
			// Blocks on the task. The body is returned whatever the status code, so errors are
			// found in the page text.
			HttpResponseMessage res = http.SendAsync(req).Result;
			return res.Content.ReadAsStringAsync().Result;
		}

		/// <summary>Invia il form del programma con _tag, _prm e i campi "nome=valore"; un campo "@nome=file:testo" e' un file.</summary>
		public string Post(string tag, string prm, params string[] fields)
		{
			MultipartFormDataContent form = new MultipartFormDataContent();
			form.Add(new StringContent(tag), "_tag");
			form.Add(new StringContent(prm), "_prm");
			foreach (string f in fields)
			{
				// Split at the first '=' so values may contain '='. A field with no '=' throws.
				int i = f.IndexOf('=');
				string name = f.Substring(0, i), value = f.Substring(i + 1);
				if (name.StartsWith("@"))
				{
					// Split at the first ':' so the content may contain ':' but the file name may
					// not. "@f_e1=:" sends an empty name and empty content.
					int j = value.IndexOf(':');
					ByteArrayContent file = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(value.Substring(j + 1)));
					// Name and file name are given with their quotes, as the header value needs
					// them.
					file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name.Substring(1) + "\"", FileName = "\"" + value.Substring(0, j) + "\"" };
					form.Add(file);
				}
				else form.Add(new StringContent(value), name);
			}
			return Send(new HttpRequestMessage(HttpMethod.Post, "ixrovio.aspx") { Content = form });
		}

		/// <summary>Il campo xml delle schermate a tabella: &lt;edit op&gt;&lt;r k&gt;&lt;f n='CAMPO'&gt;valore&lt;/f&gt;...</summary>
		public static string Edit(string op, string k, params string[] fields)
		{
			string x = "xml=<edit op='" + op + "'><r k='" + k + "'>";
			// Values go into the xml as given, so markup in them becomes part of the document.
			foreach (string f in fields) { int i = f.IndexOf('='); x += "<f n='" + f.Substring(0, i) + "'>" + f.Substring(i + 1) + "</f>"; }
			return x + "</r></edit>";
		}

		/// <summary>Le richieste di n utenti, ognuno col suo browser, fatte nello stesso momento.</summary>
		public static void Together(int n, Action<Web, int> request)
		{
			System.Threading.Thread[] threads = new System.Threading.Thread[n];
			// k is copied for the closure. Every user logs in before any thread starts, so only
			// the requests overlap.
			for (int i = 0; i < n; i++) { int k = i; Web user = new Web(); threads[i] = new System.Threading.Thread(() => request(user, k)); }
			foreach (System.Threading.Thread t in threads) t.Start();
			foreach (System.Threading.Thread t in threads) t.Join();
		}

		public string Get(string path) { return Send(new HttpRequestMessage(HttpMethod.Get, path)); }

		/// <summary>Il messaggio d'errore della pagina, vuoto se non ce n'e'.</summary>
		public static string Error(string page)
		{
			// Only the first err paragraph is read. Singleline lets it span lines.
			Match m = Regex.Match(page, "<p class=\"err\">(.*?)</p>", RegexOptions.Singleline);
			return m.Success ? m.Groups[1].Value.Trim() : "";
		}

		/// <summary>Il primo valore letto dal database dell'applicazione.</summary>
		public static object Db(string sql)
		{
			using (OdbcConnection conn = new OdbcConnection("Driver={MariaDB Unicode};Server=localhost;Database=ixrovio;User=ixrovio;Password=ixrovio;"))
			{
				conn.Open();
				OdbcCommand cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				object o = cmd.ExecuteScalar();
				// DBNull becomes null, which Number turns into 0.
				return o is DBNull ? null : o;
			}
		}

		public static int Number(string sql) { return Convert.ToInt32(Db(sql) ?? 0); }

		static int seq;
		/// <summary>Un codice fiscale nuovo a ogni chiamata.</summary>
		public static string NewCf() { return "PRV" + (DateTime.Now.Ticks / 1000 % 1000000000000L * 10 + seq++ % 10).ToString("D13"); }

		/// <summary>Un paziente nuovo inserito dal form dell'anagrafe; ne rende l'id.</summary>
		public int NewPatient(string cognome)
		{
			string cf = NewCf();
			Post("ana", "save", "codicefiscale=" + cf, "cognome=" + cognome, "nome=PROVA", "sesso=F", "dt_nascita=02/03/1990");
			// The new patient is found again by its unique codice fiscale.
			return Number("SELECT id_ana FROM ta_ana WHERE codicefiscale='" + cf + "'");
		}

		/// <summary>Un utente del dominio 1, nell'unita' e nella risorsa 1, con il profilo dato in ogni applicazione.</summary>
		public static Web WithProfile(int pro)
		{
			string cf = NewCf();
			// MAX + 1 gives the next ids, and 1 when the table is empty, since NULL counts as 0.
			int ana = Number("SELECT MAX(id_ana) FROM ta_ana") + 1, ute = Number("SELECT MAX(id_ute) FROM ts_ute") + 1;
			Db("INSERT INTO ta_ana (id_ana,cognome,nome,sesso,dt_nascita,codicefiscale) VALUES (" + ana + ",'UTENTE','PROFILO','M','1970-01-01','" + cf + "')");
			Db("INSERT INTO ta_anadom VALUES (" + ana + ",1)");
			Db("INSERT INTO ts_ute (id_ute,id_ana,id_dom,nota) VALUES (" + ute + "," + ana + ",1,'profilo " + pro + "')");
			Db("INSERT INTO ts_uteunt VALUES (" + ute + ",1," + pro + ")");
			Db("INSERT INTO ts_uteris VALUES (" + ute + ",1," + pro + ")");
			// One auth row for every application, all with the same profile.
			Db("INSERT INTO ts_auth SELECT " + ute + ", id_app, " + pro + " FROM ts_app");
			return new Web(cf);
		}
	}
}
