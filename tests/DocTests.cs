/*
 * Exercises the document area end to end: XSL view modules, document types built on them, and
 * documents saved into a fascicolo with an uploaded attachment, then edited, protected, linked to
 * an erogazione, annulled and deleted. Each test posts pages through Web.Post and checks both the
 * returned HTML and the rows read back with Web.Number and Web.Db. A type must exist before a
 * document can be saved, so NewDoc calls NewType first and then opens a fresh fascicolo for the
 * document. Ids are read back with MAX queries right after each insert, taking the newest row as
 * the one just created.
 */
using Xunit;

namespace IxroVio.Tests
{
	public class DocTests
	{
		/// <summary>
		/// The view module given to every type created here. It prints contenuto/oggetto into a
		/// paragraph with id oggetto and builds a link from the attachment's file attribute,
		/// prefixed by the (%lres%) marker that the Save test later expects rendered as res/.
		/// </summary>
		const string Xsl = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/doc'>"
			+ "<p id='oggetto'><xsl:value-of select='contenuto/oggetto'/></p><a id='allegato' href='(%lres%){allegato/immagine/@file}'>allegato</a></xsl:template></xsl:stylesheet>";
		/// <summary>
		/// The type definition saved with each type. Its three sections, riferimento, contenuto and
		/// allegato, match the paths used in Xsl and in NewDoc's document XML, and its lookup
		/// element uses context ESITO.
		/// </summary>
		const string Tpdoc = "<tpdoc><section name='riferimento'><element name='paziente' type='param' subtype='des_ana'/></section>"
			+ "<section name='contenuto'><element name='oggetto' type='string'/><element name='esito' type='lookup' context='ESITO'/></section>"
			+ "<section name='allegato'><element name='immagine' type='file'/></section></tpdoc>";

		/// <summary>Un modulo di visualizzazione e un tipo di documento nuovi, dalle loro schermate; rende l'id del tipo.</summary>
		public static int NewType(Web web, string ds)
		{
			// The module is saved first because the type below refers to it by id_tmplt. Its
			// description is "Modulo " plus the type description, which the Tpdoc test looks for
			// in both the type list and the template list.
			web.Post("doc", "tmplt", "ds_tmplt=Modulo " + ds, "xml=" + Xsl);
			// Reads back the newest template id, taken as the one just saved.
			int tmplt = Web.Number("SELECT MAX(id_tmplt) FROM td_tmplt");
			web.Post("doc", "tpdoc", "ds_tpdoc=" + ds, "id_tmplt=" + tmplt, "xml=" + Tpdoc);
			// Filters on the description as well, so the id returned is the newest type with this
			// description.
			return Web.Number("SELECT MAX(id_tpdoc) FROM td_tpdoc WHERE ds_tpdoc='" + ds + "'");
		}

		/// <summary>Un documento con un allegato, scritto in un fascicolo nuovo; rende l'id del documento.</summary>
		static int NewDoc(Web web, out int fas)
		{
			// Every call makes its own type, patient and fascicolo, so tests built on NewDoc do
			// not share rows.
			int tpdoc = NewType(web, "Referto");
			web.Post("fas", "save", "id_ana=" + web.NewPatient("DOCUMENTI"));
			fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			// The @-prefixed field posts an uploaded file as name:content. Its name matches the
			// immagine file attribute, and after the save the stored XML carries the renamed file
			// instead (see the Save test).
			string page = web.Post("doc", "save", "id_fas=" + fas, "id_tpdoc=" + tpdoc, "ds_doc=Referto di prova", "dt_doc=05/06/2026", "tm_doc=10:30",
				"xml=<doc><riferimento><paziente>X</paziente></riferimento><contenuto><oggetto>Controllo</oggetto><esito cd='1'>Normale</esito></contenuto>"
				+ "<allegato><immagine file='foto.txt'/></allegato></doc>", "@f_e3=foto.txt:contenuto allegato");
			// An empty error text means the save went through. The MAX id below only refers to
			// this document after that.
			Assert.Equal("", Web.Error(page));
			return Web.Number("SELECT MAX(id_doc) FROM td_doc");
		}

		/// <summary>
		/// Without an id, the tpdoc page proposes a sample definition and a dropdown of lookup
		/// tables. A saved type then reloads with its values and shows in the list.
		/// </summary>
		[Fact]
		public void Tpdoc_ProposesTheSampleSavesAndReadsAType()
		{
			Web web = new Web();
			string page = web.Post("doc", "tpdoc");
			Assert.Contains("Definizione di un nuovo tipo di Documento", page);
			// The sample is checked in escaped form, with quotes as &#39; and angle brackets as
			// &lt;, so the XML is shown as text inside the editor.
			Assert.Contains("&lt;element name=&#39;paziente&#39; title=&#39;Paziente&#39; type=&#39;param&#39; subtype=&#39;des_ana&#39;", page);
			Assert.Contains("<option value='ESITO'>Esito della visita</option>", page);
			int id = NewType(web, "Tipo letto");
			page = web.Post("doc", "tpdoc", "id_tpdoc=" + id);
			Assert.Contains("value=\"Tipo letto\"", page);
			Assert.Contains("context=&#39;ESITO&#39;", page);
			Assert.Contains("lfClick('" + id + "')\">Tipo letto</a>", page);
			// A description holding markup must come back escaped in the type list, in that list's
			// module column and in the template list. For example, "Tipo <i>marcato</i>" reads
			// "Tipo &lt;i&gt;marcato&lt;/i&gt;".
			id = NewType(web, "Tipo <i>marcato</i>");
			Assert.Contains("lfClick('" + id + "')\">Tipo &lt;i&gt;marcato&lt;/i&gt;</a></td><td>Modulo Tipo &lt;i&gt;marcato&lt;/i&gt;</td>", web.Post("doc", "tpdoc"));
			Assert.Contains("\">Modulo Tipo &lt;i&gt;marcato&lt;/i&gt;</a>", web.Post("doc", "tmplt"));
		}

		[Fact]
		public void Types_And_Documents_SavedTogether_GetIdsOfTheirOwn()
		{
			// Counts are taken first because other tests add rows to the same tables, so only the
			// growth is checked.
			int tmplt = Web.Number("SELECT count(*) FROM td_tmplt"), tpdoc = Web.Number("SELECT count(*) FROM td_tpdoc");
			// Six users creating types at once must add exactly six templates and six types.
			Web.Together(6, (user, i) => NewType(user, "Insieme"));
			Assert.Equal(tmplt + 6, Web.Number("SELECT count(*) FROM td_tmplt"));
			Assert.Equal(tpdoc + 6, Web.Number("SELECT count(*) FROM td_tpdoc"));
			Web web = new Web();
			web.Post("fas", "save", "id_ana=" + web.NewPatient("INSIEME"));
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas"), type = NewType(web, "Referto");
			// Six concurrent saves into one fascicolo must each leave their own td_docfas row,
			// giving a count of exactly 6.
			Web.Together(6, (user, i) => user.Post("doc", "save", "id_fas=" + fas, "id_tpdoc=" + type, "ds_doc=Insieme", "dt_doc=05/06/2026", "tm_doc=10:30",
				"xml=<doc><contenuto><oggetto>Insieme</oggetto></contenuto></doc>"));
			Assert.Equal(6, Web.Number("SELECT count(*) FROM td_docfas WHERE id_fas=" + fas));
		}

		[Fact]
		public void Tmplt_SavesATemplateAndOnlyAnAdministratorChangesAGlobalOne()
		{
			Web web = new Web();
			// With no template chosen, the page offers a sample stylesheet.
			Assert.Contains("Stylesheet di esempio", web.Post("doc", "tmplt"));
			web.Post("doc", "tmplt", "ds_tmplt=Modulo globale", "xml=" + Xsl);
			int id = Web.Number("SELECT MAX(id_tmplt) FROM td_tmplt");
			Assert.Contains("value=\"Modulo globale\"", web.Post("doc", "tmplt", "id_tmplt=" + id));
			// Clearing id_dom is what turns this template into the global one for the checks that
			// follow: a profile-2 user is refused with the administrator message, while the
			// default user's change is stored.
			Web.Db("UPDATE td_tmplt SET id_dom=NULL WHERE id_tmplt=" + id);
			string page = Web.WithProfile(2).Post("doc", "tmplt", "id_tmplt=" + id, "ds_tmplt=Cambiato", "xml=" + Xsl);
			Assert.Contains("solo da un ADMINISTRATOR", Web.Error(page));
			web.Post("doc", "tmplt", "id_tmplt=" + id, "ds_tmplt=Cambiato", "xml=" + Xsl);
			Assert.Equal("Cambiato", Web.Db("SELECT ds_tmplt FROM td_tmplt WHERE id_tmplt=" + id));
			// A stylesheet holding the escaped text &lt;allegato&gt; is stored. When shown in the
			// editor its ampersands are escaped once more, giving &amp;lt;allegato&amp;gt;.
			web.Post("doc", "tmplt", "id_tmplt=" + id, "ds_tmplt=Cambiato", "xml=" + Xsl.Replace("allegato</a>", "&lt;allegato&gt;</a>"));
			Assert.Contains("&amp;lt;allegato&amp;gt;", web.Post("doc", "tmplt", "id_tmplt=" + id));
		}

		[Fact]
		public void EditNew_GivesTheFormOfTheTypeWithThePatient()
		{
			Web web = new Web();
			int tpdoc = NewType(web, "Modulo da compilare");
			int ana = web.NewPatient("MODULO");
			// The birth date is tomorrow's date thirty years back. The birthday has not arrived
			// yet, so the age shown is 29, not 30.
			Web.Db("UPDATE ta_ana SET dt_nascita='" + System.DateTime.Today.AddDays(1).AddYears(-30).ToString("yyyy-MM-dd") + "' WHERE id_ana=" + ana);
			web.Post("fas", "save", "id_ana=" + ana);
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			string page = web.Post("doc", "edit_new", "id_fas=" + fas, "id_tpdoc=" + tpdoc);
			Assert.Contains("<title>IxroVio - Modulo da compilare</title>", page);
			Assert.Contains("<span id=\"p_des_ana\">MODULO PROVA</span>", page);
			Assert.Contains("<span id=\"p_eta_ana\">29</span>", page);
			Assert.Contains("<element name='oggetto' type='string'/>", page);
			Assert.Contains("name=\"id_fas\" value=\"" + fas + "\"", page);
			// Without a fascicolo or an erogazione to write into, edit_new refuses and names the
			// missing target.
			Assert.Contains("target (fascicolo o erogazione)", Web.Error(web.Post("doc", "edit_new", "id_tpdoc=" + tpdoc)));
		}

		[Fact]
		public void Save_StoresTheDocumentAndItsAttachmentThenShowsIt()
		{
			Web web = new Web();
			int fas;
			int id = NewDoc(web, out fas);
			string name = "a_" + id + "_1_foto.txt";
			Assert.Contains("file='" + name + "'", (string)Web.Db("SELECT xml_doc FROM td_doc WHERE id_doc=" + id));
			Assert.Equal(1, Web.Number("SELECT count(*) FROM td_docfas WHERE id_doc=" + id + " and id_fas=" + fas));
			// The attachment is served back under res/ with exactly the uploaded content.
			Assert.Equal("contenuto allegato", web.Get("res/" + name));
			string page = web.Post("doc", "show", "id_doc=" + id);
			Assert.Contains("<p id=\"oggetto\">Controllo</p>", page);
			// The (%lres%) marker from Xsl has become res/ in the rendered href.
			Assert.Contains("href=\"res/" + name + "\"", page);
			Assert.Contains("Referto di prova</a>", web.Post("fas", "edit", "id_fas=" + fas));
			// An & is written straight into the table to check that the fascicolo page escapes it
			// as &amp;.
			Web.Db("UPDATE td_doc SET ds_doc='Referto A & B' WHERE id_doc=" + id);
			Assert.Contains("Referto A &amp; B</a>", web.Post("fas", "edit", "id_fas=" + fas));
		}

		[Fact]
		public void Save_KeepsEveryAttachmentInTheResourceFolder()
		{
			Web web = new Web();
			int tpdoc = NewType(web, "Con allegati");
			web.Post("fas", "save", "id_ana=" + web.NewPatient("ALLEGATI"));
			int fas = Web.Number("SELECT MAX(id_fas) FROM td_fas");
			// "@f_e1=:" posts an empty file entry next to the real one. The save reports no error,
			// and the folder part of cartella/foto.txt is dropped, so the stored name is still
			// a_<id>_1_foto.txt.
			string page = web.Post("doc", "save", "id_fas=" + fas, "id_tpdoc=" + tpdoc, "ds_doc=Due allegati", "dt_doc=05/06/2026", "tm_doc=10:30",
				"xml=<doc><allegato><immagine file='cartella/foto.txt'/></allegato></doc>", "@f_e1=:", "@f_e3=cartella/foto.txt:allegato in cartella");
			Assert.Equal("", Web.Error(page));
			int id = Web.Number("SELECT MAX(id_doc) FROM td_doc");
			Assert.Contains("file='a_" + id + "_1_foto.txt'", (string)Web.Db("SELECT xml_doc FROM td_doc WHERE id_doc=" + id));
			Assert.Equal("allegato in cartella", web.Get("res/a_" + id + "_1_foto.txt"));
		}

		[Fact]
		public void EditUpd_ReloadsTheOldValues()
		{
			Web web = new Web();
			int fas;
			int id = NewDoc(web, out fas);
			// Editing an existing document refills the form from storage: old_val for text,
			// old_cod for the lookup code and old for the renamed attachment.
			string page = web.Post("doc", "edit_upd", "id_doc=" + id, "id_fas=" + fas);
			Assert.Contains("old_val=\"Controllo\"", page);
			Assert.Contains("old_cod=\"1\"", page);
			Assert.Contains("old=\"a_" + id + "_1_foto.txt\"", page);
			web.Post("doc", "save", "id_doc=" + id, "id_fas=" + fas, "ds_doc=Aggiornato", "dt_doc=06/06/2026", "tm_doc=11:00", "xml=<doc><contenuto><oggetto>Nuovo</oggetto></contenuto></doc>");
			Assert.Equal("Aggiornato", Web.Db("SELECT ds_doc FROM td_doc WHERE id_doc=" + id));
			// Once the fascicolo is moved to unit id 2, a further save is refused as coming from
			// another unit, and the description keeps the value from the previous save.
			Web.Db("UPDATE td_fas SET id_unt=2 WHERE id_fas=" + fas);
			page = web.Post("doc", "save", "id_doc=" + id, "id_fas=" + fas, "ds_doc=Altra unita", "dt_doc=06/06/2026", "tm_doc=11:00", "xml=<doc/>");
			Assert.Contains("unità operativa diversa", Web.Error(page));
			Assert.Equal("Aggiornato", Web.Db("SELECT ds_doc FROM td_doc WHERE id_doc=" + id));
		}

		[Fact]
		public void Del_AnnulsThenDeletesALinkedDocumentWithTheAttachments()
		{
			Web web = new Web();
			int fas;
			int id = NewDoc(web, out fas);
			// An erogazione for the same patient is created and linked, so deleting the document
			// now needs both id_fas and id_erz.
			web.Post("erz", "save", "id_ana=" + Web.Number("SELECT id_ana FROM td_fas WHERE id_fas=" + fas), "id_att=1");
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			web.Post("doc", "link", "id_doc=" + id, "id_erz=" + erz);
			// A profile-3 user is refused, and a delete that leaves out id_erz is refused as not
			// correctly specified.
			Assert.Contains("solo ad un SUPERUSER", Web.Error(Web.WithProfile(3).Post("doc", "del", "id_doc=" + id, "id_fas=" + fas, "id_erz=" + erz)));
			Assert.Contains("non correttamente specificato", Web.Error(web.Post("doc", "del", "id_doc=" + id, "id_fas=" + fas)));
			string page = web.Post("doc", "show", "id_doc=" + id, "id_fas=" + fas);
			// The show page carries id_fas and id_erz as hidden fields, which is how a delete sent
			// from that page gets both.
			Assert.Contains("name=\"id_fas\" value=\"" + fas + "\"/><input type=\"hidden\" name=\"id_erz\" value=\"" + erz + "\"", page);
			// Deletion takes two calls. The first annuls the document, setting fl_stato to A, and
			// the second removes the row, its td_docfas and td_docerz links, and its one
			// attachment.
			page = web.Post("doc", "del", "id_doc=" + id, "id_fas=" + fas, "id_erz=" + erz);
			Assert.Contains("e' stato annullato", page);
			Assert.Equal("A", Web.Db("SELECT fl_stato FROM td_doc WHERE id_doc=" + id));
			page = web.Post("doc", "del", "id_doc=" + id, "id_fas=" + fas, "id_erz=" + erz);
			Assert.Contains("e' stato cancellato con 1 file allegati", page);
			Assert.Equal(0, Web.Number("SELECT count(*) FROM td_doc WHERE id_doc=" + id));
			Assert.Equal(0, Web.Number("SELECT count(*) FROM td_docfas WHERE id_doc=" + id) + Web.Number("SELECT count(*) FROM td_docerz WHERE id_doc=" + id));
			// After deletion the attachment URL no longer returns the uploaded content.
			Assert.NotEqual("contenuto allegato", web.Get("res/a_" + id + "_1_foto.txt"));
		}

		[Fact]
		public void Status_ProtectsTheDocumentFromAnyChange()
		{
			Web web = new Web();
			int fas;
			int id = NewDoc(web, out fas);
			// Protecting sets fl_stato to R. A second call reports the document as already
			// protected, and from then on both del and save are refused.
			Assert.Contains("ora protetto", web.Post("doc", "status", "id_doc=" + id));
			Assert.Equal("R", Web.Db("SELECT fl_stato FROM td_doc WHERE id_doc=" + id));
			Assert.Contains("gia' protetto", Web.Error(web.Post("doc", "status", "id_doc=" + id)));
			Assert.Contains("protetto da qualsiasi modifica", Web.Error(web.Post("doc", "del", "id_doc=" + id, "id_fas=" + fas)));
			string page = web.Post("doc", "save", "id_doc=" + id, "id_fas=" + fas, "ds_doc=Cambiato", "dt_doc=06/06/2026", "tm_doc=11:00", "xml=<doc/>");
			Assert.Contains("protetto da qualsiasi modifica", Web.Error(page));
			// The refused save left the description as NewDoc wrote it.
			Assert.Equal("Referto di prova", Web.Db("SELECT ds_doc FROM td_doc WHERE id_doc=" + id));
		}

		[Fact]
		public void Link_TiesADocumentToAnErogazioneOfTheUnitOnce()
		{
			Web web = new Web();
			int fas;
			int id = NewDoc(web, out fas);
			int ana = Web.Number("SELECT id_ana FROM td_fas WHERE id_fas=" + fas);
			web.Post("erz", "save", "id_ana=" + ana, "id_att=1", "dt_inizio=01/02/2026", "tm_inizio=09:00");
			int erz = Web.Number("SELECT MAX(id_erz) FROM tp_erz");
			// Linking to an erogazione of the same patient and unit succeeds once and writes one
			// td_docerz row. Repeating the same pair is refused.
			string page = web.Post("doc", "link", "id_doc=" + id, "id_erz=" + erz);
			Assert.Contains("ora collegato all'erogazione", page);
			Assert.Contains("Referto di prova</a>", page);
			Assert.Equal(1, Web.Number("SELECT count(*) FROM td_docerz WHERE id_doc=" + id + " and id_erz=" + erz));
			Assert.Contains("gia' collegato", Web.Error(web.Post("doc", "link", "id_doc=" + id, "id_erz=" + erz)));
			// Markup and & written straight into the description must appear escaped in the
			// erogazione page's document list.
			Web.Db("UPDATE td_doc SET ds_doc='Referto <i>A</i> & B' WHERE id_doc=" + id);
			Assert.Contains("Referto &lt;i&gt;A&lt;/i&gt; &amp; B</a>", web.Post("erz", "edit", "id_erz=" + erz));
			web.Post("erz", "save", "id_ana=" + web.NewPatient("ALTRO"), "id_att=1");
			// An erogazione of another patient is refused.
			Assert.Contains("o di un altro assistito", Web.Error(web.Post("doc", "link", "id_doc=" + id, "id_erz=" + Web.Number("SELECT MAX(id_erz) FROM tp_erz"))));
			// The existing link is removed first so that the next refusal comes from the unit
			// check rather than from the duplicate check.
			Web.Db("DELETE FROM td_docerz WHERE id_erz=" + erz);
			Web.Db("UPDATE td_fas SET id_unt=2 WHERE id_fas=" + fas);
			Assert.Contains("di un'altra unita'", Web.Error(web.Post("doc", "link", "id_doc=" + id, "id_erz=" + erz)));
			// With the erogazione also moved to unit id 2, the refusal changes to the message
			// about this context.
			Web.Db("UPDATE tp_erz SET id_unt=2 WHERE id_erz=" + erz);
			Assert.Contains("non puo' essere modificata da questo contesto", Web.Error(web.Post("doc", "link", "id_doc=" + id, "id_erz=" + erz)));
			// A document id with no row is reported as not existing.
			Assert.Contains("inesistente", Web.Error(web.Post("doc", "link", "id_doc=99999", "id_erz=" + erz)));
		}
	}
}
