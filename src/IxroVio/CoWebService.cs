namespace IxroVio
{
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Security;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.Odbc;
    using System.Xml;
    using System.Xml.Xsl;
    using System.Xml.XPath;
    using System.Security.Principal;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;

    #region CoWebService

    /**
     * Classe del Servizio Web di IxroVio
     */
    public class CoWebService
    {
        #region members

        /// <summary>
        /// Being static, this is built once per application domain, on first use of CoWebService,
        /// and its constructor makes the log call at that moment.
        /// </summary>
        public static CoWebServer cws = new CoWebServer();

        public CoWebContext cxt;

        public IDbConnection conn;

        public int logLevel;

		#endregion members

		#region rendering

		/// <summary>
		/// Returns the number of characters written; null writes nothing and returns 0.
		/// </summary>
		public int rprint(string s) // rendering stringa sull'output
        {
            if (s == null) return 0;
            cxt.res.Write (s) ;
            return s.Length;
        }

        /// <summary>
        /// Funzione per la stampa a video del messaggio di firma del server.
        /// </summary>
        /// <returns>Ritorna una stringa plain che rappresenta il messaggio da stampare</returns>
        public string servermsg()
        {
            string s = "Questa è una copia <a target='_new' href='http://www.software-vendor.example/app'>NON REGISTRATA</a> del programma IxroVio. Se ne stai facendo un uso effettivo, ricordati di <a target='_new' href='http://www.software-vendor.example/services/registra/?usr="+cws.id+"&app="+cws.name+"'>registrarla</a>.";
            return s;
        }
		#endregion rendering
		#region API

		/**
		 * Costruttore per il Web Service
		 */
		public CoWebService (HttpContext httpcontext)
		{
			this.cxt = new CoWebContext();
			this.cxt.http = httpcontext;
			this.cxt.req = httpcontext.Request;
			this.cxt.res = httpcontext.Response;
		}

        /**
         * Inizializza la connessione con il database e altre proprieta' generali
         */
        public bool Initialize (string databasekey, string pagepathname, string pathtemplate, string pathresL, string pathresP, int logginglevel)
        {
			// databasekey is "TYPE#dbType#source"; OLEDB maps source as a virtual path to a Jet
			// file, while ODBC uses it as the whole connection string.
			string[] dbstring = databasekey.Split('#');
            // A key with fewer than two fields throws here, before the type is checked; the
            // matching case also needs a third field.
            cxt.dbType = dbstring[1];

            switch (dbstring[0])
            {
                case "OLEDB":
			{
                    conn = new OleDbConnection ("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + cxt.http.Server.MapPath(dbstring[2]));
                    break;
			}
                case "ODBC":
			{
                    conn = new OdbcConnection (dbstring[2]);
                    break;
			}
                default:
			{
                    // An unknown type returns false before any path or the log level is set.
                    return false;
			}
            }

            // Path per i processi del framework WEB, o per il layout dell'applicazione
            cxt.tmplMain = pagepathname;
            // tmplMain gets the requested page path the handler passes in; tmplPath gets the
            // mapped template and is made to end with a separator so file names can be appended.
            cxt.tmplPath = pathtemplate;
            if (!cxt.tmplPath.EndsWith (Path.DirectorySeparatorChar.ToString())) cxt.tmplPath += Path.DirectorySeparatorChar;

            cxt.resLogicalPath = pathresL;
            // The logical path is a URL, so it ends with "/" rather than the platform separator.
            if (!cxt.resLogicalPath.EndsWith("/")) cxt.resLogicalPath += "/";

            cxt.resPhysicalPath = pathresP;
            if (!cxt.resPhysicalPath.EndsWith (Path.DirectorySeparatorChar.ToString())) cxt.resPhysicalPath += Path.DirectorySeparatorChar;

			// Impostazioni del webservice (logging)
			this.logLevel = logginglevel;

            return true;
        }

		/// <summary>
		/// Funzione principale per l'esecuzione del servizio.
		/// </summary>
        public bool WebExec ()
        {
            bool retVal = false;

			// Private cacheability limits caching to the client, for 600 seconds (ten minutes)
			// from now.
			cxt.res.Cache.SetExpires(System.DateTime.Now.AddSeconds(600.0));
			cxt.res.Cache.SetCacheability(HttpCacheability.Private);
			cxt.res.Cache.SetValidUntilExpires(false);

			cxt.coll.Add (cxt.req.Params);

			cxt.sid = cxt.Read ("_sid");
			cxt.uid = cxt.Read ("_uid");
			cxt.tag = cxt.Read ("_tag");
			cxt.prm = cxt.Read ("_prm");
			cxt.ip = cxt.Read ("REMOTE_ADDR");
			cxt.errormsg = String.Empty;

            // Verifica se l'utente e' autenticato e di che tipo e' l'autenticazione
			if (!cxt.http.User.Identity.IsAuthenticated)
                cxt.errormsg = "L'uso del sistema non e' consentito ad utenti non identificati!";
			else if (cxt.http.User.Identity.AuthenticationType != "Forms")
                cxt.errormsg = "Il Sistema non gestisce il metodo di autenticazione: " + cxt.http.User.Identity.AuthenticationType;
            else
            {
				// The cast holds only because AuthenticationType was checked to be "Forms" just
				// above.
				FormsIdentity formsIdentity = (FormsIdentity) cxt.http.User.Identity;
				cxt.nickname = cxt.http.Server.HtmlEncode(formsIdentity.Name);
				cxt.tagname  = formsIdentity.Ticket.UserData;

				try
				{
					// The connection is opened only for Forms users; finally closes it even when
					// Exec_Request or Render throws, and every catch leaves retVal false.
					conn.Open();
					if (Exec_Request() && Render (cxt.tmplMain, null))
						retVal = true;
				}
				catch (OleDbException ex)
				{
					cxt.ErrorDefault("Operazione errata sul DATABASE (" + cxt.dbType + "):<br/>" + ex.Message + "<br/>Source: " + ex.Source + "<hr/>" + ex + "</hr>");
				}
				catch (OdbcException ex)
				{
					cxt.ErrorDefault("Operazione errata sul DATABASE (" + cxt.dbType + "):<br/>" + ex.Message + "<br/>Source: " + ex.Source + "<hr/>" + ex + "</hr>");
				}
				catch (Exception ex)
				{
					cxt.ErrorDefault(ex.ToString());
				}
                finally
                {
                    conn.Close();
                }

				// Transferisce sull'output le informazioni che possono essere cambiate in fase di update/delete,
				// prima di fare il Render finale, visto che le request sul database si fruppano.
				cxt.res.Flush();

				// Se c'e' stato successo viene fatto prima, questo e' solo per gestire l'errore generalizzato (vedi sotto)
				if (retVal) return true;
			}

			// Errore fatale non gestito. Qui ci si arriva solo se Exec_Request / Render hanno fallito il loro compito
            // ferocemente segnalato da uno script con cxt.errormsg, per cui di solito non entriamo mai in questo blocco.

			cxt.ErrorDefault ("Errore non segnalato nel Contesto");

			// Reached for unauthenticated or non-Forms users and after any failure; if error.aspx
			// cannot be rendered, errormsg is printed as it is.
			if (!Render ("error.aspx", null))
				rprint (cxt.errormsg);

            cxt.res.Flush();

            return false;
        }
		#endregion API
		#region internals

		/**
		 * Esegue il Request IxroVio
		 */
		private bool Exec_Request ()
        {
            // Se non e' specificata la sessione, la legge dal cookie se presente
            if (cxt.sid.Length == 0 && (cxt.req.Cookies[".COSID"] != null))
                cxt.sid = cxt.req.Cookies[".COSID"].Value;

            // Apre la sessione per l'utente. Se non c'e', la crea
            if (cxt.sid.Length > 0 && !CoDb.SessionRead(conn, cxt))
            {
                // A session id that cannot be read is dropped and its cookie expired now, so the
                // next request starts a new session.
                cxt.errormsg = "La precedente sessione non era stata chiusa regolarmente. Si prega di riprovare !";
                cxt.sid = String.Empty;
				cxt.res.Cookies[".COSID"].Value = cxt.sid;
				cxt.res.Cookies[".COSID"].Expires = DateTime.Now;
                return false;
            }

            // A new session cookie lasts 12 hours; if SessionNew fails, the user is refused.
            if (cxt.sid.Length == 0)
                if (CoDb.SessionNew(conn, cxt))
                {
                    cxt.res.Cookies[".COSID"].Value = cxt.sid;
                    cxt.res.Cookies[".COSID"].Expires = DateTime.Now.AddHours(12);
                }
                else
                {
                    cxt.ErrorDefault("L'utente "+ cxt.nickname + " non e' autorizzato ad accedere in IxroVio !");
                    return false;
                }

			// Controlla che id default siano validi, se no recupera quelli di default
			if (cxt.session.id_unt <= 0 || cxt.session.id_ris <= 0  || cxt.session.id_ana <= 0 || cxt.session.id_app <= 0)
				if (!CoDb.SessionDefault(conn, cxt))
				{
					// Reached when any of the four session ids is zero or negative and
					// SessionDefault fails.
					cxt.ErrorDefault("BAD_SES_DFLT");
					return false;
				}

			// Mette in memoria il path logico e fisico per gli attachment (se ce ne sono)
            for (int i = 0; i < cxt.req.Files.Count; i++)
            {
                string cLabel = cxt.req.Files.GetKey(i);
                string cBrwLoad = cxt.req.Files[i].FileName;
                // A file field left empty in the form has no name and is skipped.
                if (cBrwLoad.Length == 0) continue; // controllo!
                // Keeps only the name after the last "\" or "/"; for example, "C:\docs\a.pdf"
                // gives "a.pdf". A name without separators stays whole.
                string cBrwLoad_File = cBrwLoad.Substring(cBrwLoad.LastIndexOfAny(new char[] {'\\', '/'}) + 1);

				cxt.all.Add (cLabel, cBrwLoad_File);
				CoDb.WriteLog (conn, cxt, "Allegato [" + cLabel + "] " + cBrwLoad + " --> " + cBrwLoad_File, CoDb.MSG_TYPE.NOTIFY);
            }

            // CoApp.Exec runs between the two loops and may change cxt.all; afterwards, only
            // uploads whose entry starts with "a_" are saved, under resPhysicalPath.
            bool retVal = CoApp.Exec(conn, cxt);
            
			for (int i = 0; i < cxt.req.Files.Count; i++)
            {
                string cAttachmentName = cxt.all.Get (cxt.req.Files.GetKey(i));
                if (cAttachmentName != null && cAttachmentName.StartsWith("a_"))
                    cxt.req.Files[i].SaveAs (cxt.resPhysicalPath + cAttachmentName);
            }

            // A session id emptied during execution expires the cookie; otherwise logLevel 2 and
            // above records the operation.
            if (cxt.sid.Length == 0)
            {
				cxt.res.Cookies[".COSID"].Value = "";
				cxt.res.Cookies[".COSID"].Expires = DateTime.Now;
            }
            else if (logLevel >= 2)
               CoDb.WriteOp(conn, cxt);

            // The session is written back only on success; on failure, logLevel 1 and above logs
            // errormsg.
            if (retVal)
            {
                CoDb.SessionWrite(conn, cxt);
            }
            else
            {
                cxt.ErrorDefault ("Errore non segnalato durante l'esecuzione");

                if (logLevel >= 1)
                    CoDb.WriteLog(conn, cxt, cxt.errormsg, CoDb.MSG_TYPE.EXCEPTION);
            }

            return retVal;
        }



        private string AddWebPath(string filename)
        {
            string cName = String.Empty;
			// A null tmplPath yields a path that starts at the separator; backslashes in filename
			// become the platform separator.
			if (cxt.tmplPath != null)	// rel path
                cName += cxt.tmplPath;
            if (!cName.EndsWith (Path.DirectorySeparatorChar.ToString()))
                cName += Path.DirectorySeparatorChar;
            cName += filename.Replace('\\', Path.DirectorySeparatorChar);

            return cName;
        }


        /**
         * Rende una tabella body prodotta dal processo
         */
        private bool Render (String tmpl, String segment)
        {
            int i, j;
            bool toprint = false;
			bool segmentation = false;

			// Determina il path corretto per il template, se assoluto o meno.
            String cBuffer, cTemplate;
			// A tmpl that exists as given, whether absolute or relative to the working directory,
			// is used directly; otherwise it is looked up under tmplPath.
			if (File.Exists (tmpl))
				cTemplate = tmpl;
			else
				cTemplate = AddWebPath(tmpl);

			String cMarkBegin = null;
			String cMarkFinal = null;

			if (!File.Exists (cTemplate))
			{
				cxt.errormsg = "Pagina " + cTemplate + " non trovata";
				return false;
			}

			// Apertura del file sul filesystem e lettura riga per riga
			using (StreamReader sr = File.OpenText (cTemplate)) {

			// With a segment, only lines strictly between "<!-- seg_begin -->" and "<!-- seg_end
			// -->" are rendered; markers must match the whole line exactly, and several pairs
			// print several blocks.
			if (segment != null && segment != String.Empty)
			{
				cMarkBegin = "<!-- " + segment + "_begin -->";
				cMarkFinal = "<!-- " + segment + "_end -->";
				segmentation = true;
			}

            while ((cBuffer = sr.ReadLine()) != null ) 
            {
				// Se il rendering e' con segmenti, verifica se deve agire e in caso in che fase (ON/OFF)
				if (segmentation)
				{
					// la stampa e' attivata, comparato il finale
					if (toprint)
					{
						if (cBuffer == cMarkFinal)
						{
							toprint = false;
							continue;
						}
					}
					// la stampa e' disattiva, comparato il begin
					else
					{
						if (cBuffer == cMarkBegin)
						{
							toprint = true;
							continue;
						}

						continue;
					}
				}

				// Tags on a line are handled left to right: text before each tag is printed and
				// the rest is kept for the next pass. "<%%>" is simply removed, and a "<%" with no
				// later "%>" ends the scan so the line prints as it is. Tags cannot span lines.
				while ((i = cBuffer.IndexOf("<%")) >= 0)
                {
                    if ((j = cBuffer.IndexOf("%>", i + 2)) < 0)
                        break;

                    if (j == i + 2)
                        cBuffer = cBuffer.Remove (i, 4) ;
                    else
                    {
                        if (i > 0)
                            rprint (cBuffer.Substring(0, i));

                        string sNome = cBuffer.Substring (i + 2, j - (i + 2)) ;

                        String s;
                        // For example, "a<%x%>b" prints "a", then the value of x, then "b" and the
                        // newline.
                        cBuffer = cBuffer.Substring (j + 2) ;

						// Direttiva Componi. Rende un altro file sull'output corrente, al completamento della riga corrente
						if (sNome[0] == '!')
						{
							// "<%!name%>" or "<%!name!segment%>" renders another template at this
							// point in the line; a name without "." is a context key whose value
							// is the template name.
							s = "<p>Direttiva INCLUDE non corretta: " + sNome + "</p>";

							// Valuta quale template rendere, e l'eventuale segmento richiesto
							String[] cTemplInclude = sNome.Split('!');
							if (cTemplInclude.Length <= 1)
							{
								rprint (s);
								continue;
							}

							String cTemplNameInc = cTemplInclude[1].Trim();
							String cTemplSegment = null;

							// se non ha '.' e' una ref attraverso un placeholder
							if (cTemplNameInc.IndexOf(".") < 0)
							{
								if (!cxt.Exists (cTemplNameInc))
								{
									rprint (s);
									continue;
								}

								cTemplNameInc = cxt.Read (cTemplNameInc); // e' specificato un alias, non il template
							}

							if (cTemplInclude.Length == 3) // specificato un segmento
								cTemplSegment = cTemplInclude[2].Trim();

							// A failed include aborts the whole render and leaves in place the
							// output already written.
							if (!Render (cTemplNameInc, cTemplSegment))
							{
								sr.Close();
								return false;
							}
						}
						
						// Trasforma un contesto XML con un template XSL e rende l'output
						else if (sNome[0] == '?')
						{
							// "<%?xml?xsl%>" needs exactly two parts; each part is a file under
							// tmplPath if it contains ".", otherwise a context key holding the
							// text.
							String cContestoXSL = sNome.Substring(1);

							s = "<p>Direttiva TRANSFORM non corretta: " + sNome + "</p>";

							String[] cXSL = cContestoXSL.Split('?');
							if (cXSL.Length != 2)
								rprint (s);
							else if (!renderTransform (cXSL[0].Trim(), cXSL[1].Trim()))
								rprint (s);
						}

						/* Oggetti speciali.  Nome oggetto comincia con '_' 
						 * - tag          <- tag di sessione
						 * - sid          <- id sessione
						 * - uid          <- id utente
						 * - prm          <- parametri di chiamata
						 * - ip           <- indirizzo ip di accesso
						 * - wl           <- whoami
						 * - appmenubar   <- barra di menù principale
						 * - respath	  <- path per le risorse
						 * - errormsg	  <- messaggio corrente di errore
						 * - servermsg	  <- messaggio generico della sessione (pagina di firma esterna)
						 * - serverinfo	  <- dati sull'infrastruttura server
						 * - serverid     <- id del server corrente
						 */
						else if (sNome[0] == '_')
                        {
                            // Only sid, uid, tag and prm are HTML-encoded; the other values are
                            // printed as they are.
                            String cNomeSpecial = sNome.Substring(1);

                            if (cNomeSpecial == "sid")
								rprint (HttpUtility.HtmlEncode(cxt.sid));
							else if (cNomeSpecial == "uid")
								rprint (HttpUtility.HtmlEncode(cxt.uid));
							else if (cNomeSpecial == "tag")
								rprint (HttpUtility.HtmlEncode(cxt.tag));
							else if (cNomeSpecial == "prm")
								rprint (HttpUtility.HtmlEncode(cxt.prm));
							else if (cNomeSpecial == "ip")
								rprint (cxt.ip);
							else if (cNomeSpecial == "wl")
								rprint (cxt.Read("script_name"));
							else if (cNomeSpecial == "appmenubar")
								rprint (CoMenu.GetMenuBar(cxt.session.id_app));
							else if (cNomeSpecial == "respath")
								rprint (cxt.resLogicalPath);
							else if (cNomeSpecial == "errormsg")
								rprint (cxt.errormsg);
							else if (cNomeSpecial == "serverid")
								rprint (cws.id);
							else if (cNomeSpecial == "serverinfo")
								rprint (cws.ToString());
							else if (cNomeSpecial == "servermsg")
								rprint (servermsg());
							else if (cNomeSpecial == "id_ana")
								rprint (Convert.ToString (cxt.session.id_ana));
							else if (cNomeSpecial == "id_unt")
								rprint (Convert.ToString (cxt.session.id_unt));
							else if (cNomeSpecial == "id_ris")
								rprint (Convert.ToString (cxt.session.id_ris));
							else if (cNomeSpecial == "id_ctt")
								rprint (Convert.ToString (cxt.session.id_ctt));
							else if (cNomeSpecial == "id_ctr")
								rprint (Convert.ToString (cxt.session.id_ctr));
							else if (cNomeSpecial == "id_erz")
								rprint (Convert.ToString (cxt.session.id_erz));
							else if (cNomeSpecial == "id_att")
								rprint (Convert.ToString (cxt.session.id_att));
							else if (cNomeSpecial == "nickname")	// Nome nello user context
								rprint (cxt.nickname);
							else if (cNomeSpecial == "tagname")		// TagName nell'user context
								rprint (cxt.tagname);
							else if (cNomeSpecial == "ds_app")
								rprint (CoDb.Id2Ds(conn, "app", cxt.session.id_app, cxt.dbType));
							else if (cNomeSpecial == "ds_op")
								rprint (CoDb.Id2Ds(conn, "op", cxt.oid, cxt.dbType));
							else if (cNomeSpecial == "ds_ute")
								rprint (cxt.nickname);
							else if (cNomeSpecial == "ds_ana")
								rprint (CoDb.Id2Ds(conn, "ana", cxt.session.id_ana, cxt.dbType));
							else if (cNomeSpecial == "ds_dom")
								rprint (CoDb.Id2Ds(conn, "dom", cxt.dom, cxt.dbType));
							else if (cNomeSpecial == "ds_pro")
								rprint (CoDb.Id2Ds(conn, "pro", cxt.session.id_pro, cxt.dbType));
							else if (cNomeSpecial == "ds_unt")
								rprint (CoDb.Id2Ds(conn, "unt", cxt.session.id_unt, cxt.dbType));
							else if (cNomeSpecial == "ds_ris")
								rprint (CoDb.Id2Ds(conn, "ris", cxt.session.id_ris, cxt.dbType));
							else if (cNomeSpecial == "ds_att")
								rprint (CoDb.Id2Ds(conn, "att", cxt.session.id_att, cxt.dbType));
							else if (cNomeSpecial == "dt_exec")
								rprint (System.DateTime.Now.ToString("dd/MM/yyyy"));
							else if (cNomeSpecial == "tm_exec")
								rprint (System.DateTime.Now.ToString("HH:mm:ss"));
							else if (cNomeSpecial == "dttm_exec")
								rprint (System.DateTime.Now.ToString("dd/MM/yyyy-HH:mm"));
							else
								rprint ("[Placeholder speciale non identificato : " + sNome + "]");

						}

						// Placeholder HTML
						else if (sNome[0] == '.')
                        {
                            // "<%.name%>" prints nothing when name is absent, whereas a plain
                            // placeholder prints a notice.
                            String cTestoHtml = sNome.Substring(1);
                            if (cxt.Exists (cTestoHtml))
                                rprint (cxt.Read(cTestoHtml));
                        }

						// Placeholder normale
						else if (cxt.Exists (sNome))
                            rprint (cxt.Read (sNome)) ;

                        else
                            rprint ("<p>Placeholder obbligatorio non presente : " + sNome + "</p>");
                    }
                }

				if (cBuffer.Length > 0)
					rprint (cBuffer);

                // Every rendered source line gets a newline; marker lines and lines outside the
                // segment produce nothing.
                rprint ("\n");
            }

			// Chiusura del reader.
			sr.Close();
			}

			return true;
        }

		private bool renderTransform (String xml, String xsl)
		{
			XmlDocument xmlDocument = new XmlDocument ();
			XmlDocument xslDocument = new XmlDocument ();
			XslTransform xslTransform = new XslTransform ();

			// With no resolver, external entities and references in these documents are not
			// fetched.
			xmlDocument.XmlResolver = null;
			xslDocument.XmlResolver = null;

			// This returns true or throws; load and transform errors reach whoever called Render.
			if (xml.IndexOf(".") >= 0)
                xmlDocument.Load (AddWebPath(xml));
			else
                xmlDocument.LoadXml (cxt.Read(xml));

            if (xsl.IndexOf(".") >= 0)
                xslDocument.Load (AddWebPath(xsl));
			else
                xslDocument.LoadXml (cxt.Read(xsl));

            // The null resolver also leaves xsl:include and xsl:import unresolved.
            xslTransform.Load(xslDocument.CreateNavigator(), null, null);

			StringWriter sw = new StringWriter();
			XmlTextWriter xmlOut = new XmlTextWriter(sw);
			xslTransform.Transform(xmlDocument.CreateNavigator(), null, xmlOut, null);

            rprint (sw.ToString());

			return true;
		}

		#endregion internals
	}
    #endregion CoWebService
}
