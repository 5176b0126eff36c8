/*
 * Drives the service, fascicolo, erogazione and info pages as seen from the default Web user's
 * unit, checking both the HTML and the tables behind it. Service tests move a patient through
 * states with svc/status, which updates or removes the tr_carico row and records history.
 * Fascicolo and erogazione tests cover the form, insert, update, concurrent inserts, annulment
 * when documents are linked, and refusal from another unit. Info tests read the catalogue of
 * services and their prices.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class SvcTests
	{
		[Fact]
		public void List_ShowsTheUnitTheCurrentPatientAndTheVerbs()
		{
			Web web = new Web();
			int id = web.NewPatient("SERVIZIO");
			// The list page heads with the unit's name and code, shows the patient with sex and
			// birth date, and offers each allowed transition as a button calling V(patient id,
			// rule).
			string page = web.Post("svc", "list", "id_ana=" + id);
			Assert.Contains("<h3>Ambulatorio di Cardiologia [AMB]</h3>", page);
			Assert.Contains("SERVIZIO PROVA (F, 02/03/1990)", page);
			Assert.Contains("value=\"Accettazione\" onclick=\"V(" + id + ",1)\"", page);
		}

		[Fact]
		public void Status_MovesThePatientThroughItsStatesByTheRules()
		{
			Web web = new Web();
			int id = web.NewPatient("STATI");
			// Rule 1 puts the patient in tr_carico with state 1 and offers rule 2 next.
			string page = web.Post("svc", "status", "id_ana=" + id, "id_regstato=1");
			Assert.Contains("In attesa (", page);
			Assert.Contains("onclick=\"V(" + id + ",2)\"", page);
			Assert.Equal(1, Web.Number("SELECT id_stato FROM tr_carico WHERE id_unt=1 and id_ana=" + id));
			// At that point rule 3 is refused for everyone, and rule 2 is refused to a profile-4
			// user.
			Assert.Contains("Operazione non registrabile", Web.Error(web.Post("svc", "status", "id_ana=" + id, "id_regstato=3")));
			Assert.Contains("Diritti insufficienti", Web.Error(Web.WithProfile(4).Post("svc", "status", "id_ana=" + id, "id_regstato=2")));
			web.Post("svc", "status", "id_ana=" + id, "id_regstato=2");
			Assert.Equal(2, Web.Number("SELECT id_stato FROM tr_carico WHERE id_unt=1 and id_ana=" + id));
			// Rule 3 accepted after rule 2 removes the patient from tr_carico altogether.
			web.Post("svc", "status", "id_ana=" + id, "id_regstato=3");
			Assert.Equal(0, Web.Number("SELECT count(*) FROM tr_carico WHERE id_unt=1 and id_ana=" + id));
			// Three accepted transitions give three history rows, so the two refused attempts
			// recorded nothing.
			Assert.Equal(3, Web.Number("SELECT count(*) FROM tr_history WHERE id_unt=1 and id_ana=" + id));
			Assert.Contains("Anagrafica sconosciuta", Web.Error(web.Post("svc", "status", "id_ana=99999", "id_regstato=1")));
		}

		[Fact]
		public void History_ListsTheEventsOfThePatient()
		{
			Web web = new Web();
			int id = web.NewPatient("STORIA");
			web.Post("svc", "status", "id_ana=" + id, "id_regstato=1");
			string page = web.Post("svc", "history", "id_ana=" + id);
			Assert.Contains("<h3>STORIA PROVA</h3>", page);
			Assert.Contains("<td>Accettazione</td>", page);
			// The per area serves the same history. Without id_ana it reports the patient as not
			// given.
			Assert.Contains("<td>Accettazione</td>", web.Post("per", "history", "id_ana=" + id));
			Assert.Contains("Anagrafica non specificata", Web.Error(web.Post("per", "history")));
		}

		[Fact]
		public void Search_FindsFascicoliAndErogazioniByCriterion()
		{
			Web web = new Web();
			int id = web.NewPatient("ELENCHI");
			web.Post("fas", "save", "id_ana=" + id, "ds_fas=Fascicolo aperto");
			web.Post("erz", "save", "id_ana=" + id, "id_att=2", "dt_inizio=03/03/2026", "tm_inizio=08:00");
			// criterio picks the list. For fas, 2 lists empty fascicoli and includes the new one,
			// while 3 leaves it out. For erz, 1 lists erogazioni in progress within the dt_inizio
			// to dt_fine range.
			string page = web.Post("svc", "search", "type=fas", "criterio=2", "id_ana=" + id);
			Assert.Contains("<h3>Fascicoli vuoti</h3>", page);
			Assert.Contains("Fascicolo aperto</a>", page);
			Assert.DoesNotContain("Fascicolo aperto</a>", web.Post("svc", "search", "type=fas", "criterio=3", "id_ana=" + id));
			page = web.Post("per", "search", "type=erz", "criterio=1", "id_ana=" + id, "dt_inizio=01/03/2026", "dt_fine=31/03/2026");
			Assert.Contains("<h3>Erogazioni in corso</h3>", page);
			Assert.Contains("Elettrocardiogramma</a>", page);
			// Each erogazione row links back to its patient through lfAna with the patient id.
			Assert.Contains("lfAna(" + id + ")", page);
			// A second patient and fascicolo whose names hold markup and & check that both search
			// lists escape them.
			id = web.NewPatient("ELENCHI <i>&</i>");
			web.Post("fas", "save", "id_ana=" + id, "ds_fas=Cartella <b>A</b> & B");
			web.Post("erz", "save", "id_ana=" + id, "id_att=2", "dt_inizio=04/03/2026", "tm_inizio=08:00");
			page = web.Post("svc", "search", "type=fas", "criterio=2", "id_ana=" + id);
			Assert.Contains("Cartella &lt;b&gt;A&lt;/b&gt; &amp; B</a>", page);
			Assert.Contains("ELENCHI &lt;i&gt;&amp;&lt;/i&gt; PROVA</a>", page);
			Assert.Contains("ELENCHI &lt;i&gt;&amp;&lt;/i&gt; PROVA</a>", web.Post("svc", "search", "type=erz", "criterio=1", "id_ana=" + id));
		}
	}

	public class FasTests
	{
		[Fact]
		public void Edit_ProposesANewFascicoloAndShowsAnExistingOne()
		{
			Web web = new Web();
			int id = web.NewPatient("FASCICOLO");
			// With no fascicolo yet for this patient, the proposed description ends in N.ro 1.
			Assert.Contains("value=\"Fascicolo Ambulatorio di Cardiologia N.ro 1\"", web.Post("fas", "edit", "id_ana=" + id));
			web.Post("fas", "save", "id_ana=" + id, "ds_fas=Primo", "nota=una nota");
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			string page = web.Post("fas", "edit", "id_fas=" + fas);
			Assert.Contains("value=\"Primo\"", page);
			Assert.Contains(">una nota</textarea>", page);
			// A quote in the description and a closing textarea tag in the note must both be
			// escaped on reload, so neither ends the attribute or the textarea early.
			web.Post("fas", "save", "id_fas=" + fas, "id_ana=" + id, "ds_fas=Visita \"urgente\"", "nota=</textarea>");
			page = web.Post("fas", "edit", "id_fas=" + fas);
			Assert.Contains("value=\"Visita &quot;urgente&quot;\"", page);
			Assert.Contains(">&lt;/textarea&gt;</textarea>", page);
			Assert.Contains("onclick=\"fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'ana','card')\"", page);
			// The edit form without a patient or fascicolo is refused.
			Assert.Contains("Anagrafica non specificata", Web.Error(web.Post("fas", "edit")));
		}

		[Fact]
		public void Save_InsertsUpdatesAndDeletesAnEmptyFascicolo()
		{
			Web web = new Web();
			int id = web.NewPatient("SALVA");
			Assert.Contains("Registrazione correttamente effettuata", web.Post("fas", "save", "id_ana=" + id, "ds_fas=Da cambiare", "dt_inizio=01/01/2026"));
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			web.Post("fas", "save", "id_fas=" + fas, "id_ana=" + id, "ds_fas=Cambiato", "dt_fine=31/01/2026");
			Assert.Equal("Cambiato", Web.Db("SELECT ds_fas FROM td_fas WHERE id_fas=" + fas));
			// A profile-3 user may not delete. The default user's delete removes an empty
			// fascicolo outright.
			Assert.Contains("un superutente", Web.Error(Web.WithProfile(3).Post("fas", "save", "id_fas=" + fas, "cmd_delete=1")));
			Assert.Contains("Il fascicolo è stato eliminato", web.Post("fas", "save", "id_fas=" + fas, "id_ana=" + id, "cmd_delete=1"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM td_fas WHERE id_fas=" + fas));
		}

		[Fact]
		public void Save_GivesFascicoliSavedTogetherIdsOfTheirOwn()
		{
			int id = new Web().NewPatient("FASCICOLI");
			// Eight concurrent inserts for one patient must leave eight rows, none lost or merged.
			Web.Together(8, (user, i) => user.Post("fas", "save", "id_ana=" + id, "ds_fas=Insieme"));
			Assert.Equal(8, Web.Number("SELECT count(*) FROM td_fas WHERE id_ana=" + id));
		}

		[Fact]
		public void Save_AnnulsAFascicoloWithDocumentsAndRefusesAnotherUnit()
		{
			Web web = new Web();
			web.Post("fas", "save", "id_ana=" + web.NewPatient("ANNULLA"), "ds_fas=Con documenti");
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			// A single td_docfas row, even one naming an arbitrary document id, is enough for
			// cmd_delete to annul the fascicolo (fl_stato A) rather than remove it.
			Web.Db("INSERT INTO td_docfas VALUES (99999," + fas + ")");
			Assert.Contains("e' stato annullato", web.Post("fas", "save", "id_fas=" + fas, "cmd_delete=1"));
			Assert.Equal("A", Web.Db("SELECT fl_stato FROM td_fas WHERE id_fas=" + fas));
			// Once the fascicolo belongs to unit id 2, a save from this user's context is refused.
			Web.Db("UPDATE td_fas SET id_unt=2 WHERE id_fas=" + fas);
			Assert.Contains("non può essere modificato in questo contesto", Web.Error(web.Post("fas", "save", "id_fas=" + fas, "ds_fas=Altro")));
		}
	}

	public class ErzTests
	{
		[Fact]
		public void Edit_ProposesANewErogazioneWithItsListsAndShowsAnExistingOne()
		{
			Web web = new Web();
			int id = web.NewPatient("EROGAZIONE");
			// A new form for activity 1 fills the dropdowns and proposes the activity's name as
			// the description.
			string page = web.Post("erz", "edit", "id_ana=" + id, "id_att=1");
			Assert.Contains("Medico cardiologo</option>", page);
			Assert.Contains("Libera professione</option>", page);
			Assert.Contains("value=\"Visita cardiologica\"", page);
			web.Post("erz", "save", "id_ana=" + id, "id_att=1", "id_ctr=2", "dt_inizio=02/02/2026", "tm_inizio=10:15", "nota=prima");
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			page = web.Post("erz", "edit", "id_erz=" + erz);
			Assert.Contains("name=\"tm_inizio\" value=\"10:15\"", page);
			// The id_ctr=2 saved above comes back as the selected option.
			Assert.Contains("<option value='2' selected='1'>Libera professione</option>", page);
			Assert.Contains("onclick=\"fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'ana','card')\"", page);
		}

		[Fact]
		public void Save_InsertsUpdatesAndRefusesTheSameActivityTheSameDay()
		{
			Web web = new Web();
			int id = web.NewPatient("STESSOGIORNO");
			// Today's date makes the duplicate check apply: a second save of activity 1 on the
			// same day is refused even at another time.
			string oggi = "dt_inizio=" + System.DateTime.Now.ToString("dd/MM/yyyy");
			Assert.Contains("Aggiornamento Correttamente Effettuato", web.Post("erz", "save", "id_ana=" + id, "id_att=1", oggi, "tm_inizio=08:00"));
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			Assert.Contains("due volte la stessa attivita'", Web.Error(web.Post("erz", "save", "id_ana=" + id, "id_att=1", oggi, "tm_inizio=16:00")));
			// A profile-2 save without id_att is refused for the missing activity.
			Assert.Contains("Attività non specificata", Web.Error(Web.WithProfile(2).Post("erz", "save", "id_ana=" + id)));
			// A new save that gives no dt_inizio is refused as a duplicate as well.
			Assert.Contains("due volte la stessa attivita'", Web.Error(web.Post("erz", "save", "id_ana=" + id, "id_att=1", "dt_fine=01/01/2027", "tm_fine=12:00")));
			// Passing id_erz updates the existing row instead, so the same end values are accepted
			// there.
			web.Post("erz", "save", "id_erz=" + erz, "id_ana=" + id, "nota=aggiornata", "dt_fine=01/01/2027", "tm_fine=12:00");
			Assert.Equal("aggiornata", Web.Db("SELECT nota FROM tp_erz WHERE id_erz=" + erz));
		}

		[Fact]
		public void Save_GivesErogazioniSavedTogetherIdsOfTheirOwn()
		{
			Web web = new Web();
			int[] ana = new int[8];
			for (int i = 0; i < ana.Length; i++) ana[i] = web.NewPatient("EROGAZIONI");
			// Each of eight concurrent users saves for its own patient, picked by i, and the count
			// over all eight ids must be eight.
			Web.Together(ana.Length, (user, i) => user.Post("erz", "save", "id_ana=" + ana[i], "id_att=1"));
			Assert.Equal(ana.Length, Web.Number("SELECT count(*) FROM tp_erz WHERE id_ana IN (" + string.Join(",", ana) + ")"));
		}

		[Fact]
		public void Save_DeletesOrAnnulsWithinTheRules()
		{
			Web web = new Web();
			int id = web.NewPatient("ELIMINA");
			web.Post("erz", "save", "id_ana=" + id, "id_att=2");
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			// Delete rules in order: profile 3 is refused outright; with dt_reg moved into the
			// past, profile 2 is refused by date; a linked document turns the default user's
			// delete into an annulment; and with the link gone, the row is removed.
			Assert.Contains("Profilo utente insufficiente!", Web.Error(Web.WithProfile(3).Post("erz", "save", "id_erz=" + erz, "cmd_delete=1")));
			Web.Db("UPDATE tp_erz SET dt_reg='2020-01-01' WHERE id_erz=" + erz);
			Assert.Contains("in relazione alla data", Web.Error(Web.WithProfile(2).Post("erz", "save", "id_erz=" + erz, "cmd_delete=1")));
			Web.Db("INSERT INTO td_docerz VALUES (99998," + erz + ")");
			Assert.Contains("e' stata annullata", web.Post("erz", "save", "id_erz=" + erz, "cmd_delete=1"));
			Web.Db("DELETE FROM td_docerz WHERE id_erz=" + erz);
			Assert.Contains("L'erogazione è stata eliminata", web.Post("erz", "save", "id_erz=" + erz, "id_ana=" + id, "cmd_delete=1"));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM tp_erz WHERE id_erz=" + erz));
		}

		[Fact]
		public void Save_IsAllowedOnlyInTheUnitOfPertinence()
		{
			Web web = new Web();
			web.Post("erz", "save", "id_ana=" + web.NewPatient("PERTINENZA"), "id_att=1");
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			Web.Db("UPDATE tp_erz SET id_unt=2 WHERE id_erz=" + erz);
			// The refusal is looked for in the page itself, and nota stays NULL, so nothing was
			// written.
			Assert.Contains("solo nell'unità di pertinenza", web.Post("erz", "save", "id_erz=" + erz, "nota=no"));
			Assert.Null(Web.Db("SELECT nota FROM tp_erz WHERE id_erz=" + erz));
		}
	}

	public class InfoTests
	{
		[Fact]
		public void Main_ShowsUnitsAndActivityTypes()
		{
			Web web = new Web();
			string page = web.Post("info", "main");
			Assert.Contains("Informazioni sui Servizi", page);
			Assert.Contains("Ambulatorio di Cardiologia</option>", page);
			Assert.Contains("Diagnostica strumentale</option>", page);
			// A unit one above the current maximum id is inserted and deleted within the test.
			// Choosing it still lists the cardiology unit in the dropdown.
			int unt = Web.Number("SELECT MAX(id_unt) FROM ts_unt") + 1;
			Web.Db("INSERT INTO ts_unt (id_unt,ds_unt,id_dom,id_ger) VALUES (" + unt + ",'Direzione',1,0)");
			Assert.Contains("Ambulatorio di Cardiologia</option>", web.Post("info", "main", "id_unt=" + unt));
			Web.Db("DELETE FROM ts_unt WHERE id_unt=" + unt);
		}

		[Fact]
		public void Erbs_ListsTheServicesThatMatch()
		{
			Web web = new Web();
			// id_tpatt=2 keeps Elettrocardiogramma and drops Visita cardiologica. An unknown
			// id_unt gives the no-match message.
			string page = web.Post("info", "erbs", "id_tpatt=2");
			Assert.Contains("fSet(frm,'id_erb','2');fSubmit(frm,'info','erb')\">Elettrocardiogramma</a>", page);
			Assert.DoesNotContain("Visita cardiologica", page);
			Assert.Contains("Nessun servizio corrisponde", web.Post("info", "erbs", "id_unt=99"));
		}

		[Fact]
		public void Erb_ShowsConditionsAndPrices()
		{
			Web web = new Web();
			string page = web.Post("info", "erb", "id_erb=1");
			Assert.Contains("<h3>Visita cardiologica</h3>", page);
			// Prices are printed with a comma as decimal separator, here 20,66/0, next to the
			// agreement's name.
			Assert.Contains("<td>Servizio Sanitario Nazionale</td><td>20,66/0</td>", page);
			// An activity and a service with & in the name are inserted directly to check escaping
			// in both the list link and the detail heading. They are deleted at the end so other
			// tests do not see them.
			Web.Db("INSERT INTO tp_att VALUES (90,'Eco & Doppler',9)");
			Web.Db("INSERT INTO tp_erb VALUES (90,90,1,1,'SSN',1,30,10)");
			Assert.Contains(">Eco &amp; Doppler</a>", web.Post("info", "erbs", "id_att=90"));
			Assert.Contains("<h3>Eco &amp; Doppler</h3>", web.Post("info", "erb", "id_erb=90"));
			Web.Db("DELETE FROM tp_erb WHERE id_erb=90");
			Web.Db("DELETE FROM tp_att WHERE id_att=90");
		}
	}
}
