using System;
using System.Web;
using System.Configuration;

namespace IxroVio
{
	public class CoWebHandler : IHttpHandler
	{
		//------esegue la richiesta della pagina

		public void ProcessRequest(HttpContext httpcontext)
		{
			//naviga nel nodo di configurazione della applicazione richiesta
			//e preleva il vettore di stringhe di configurazione
			//il nome della pagina o gestore richiesto

			string filename=httpcontext.Request.PhysicalPath;
			// For a path ending in "\orders.aspx", simplename is "orders.aspx", and its lowercase
			// form is the appSettings key for the page.
			string simplename=filename.Substring(filename.LastIndexOf(System.IO.Path.DirectorySeparatorChar)+1);
			string codename=simplename;
			if (simplename.IndexOf('.')>=0) codename=simplename.Substring(0, simplename.LastIndexOf('.'));
			
			//leggo le informazioni di configurazione
			//provvede httpruntime a servire i file su cui non e' autorizzato
			string cfg=ConfigurationSettings.AppSettings[simplename.ToLower()];
			
			//mancano le specifiche?
			if(cfg==null)
			{
				httpcontext.Response.Write("<h2>La pagina "+simplename+" non puo' essere servita!</h2>\n<hr>\n");
				return;
			}
			// The entry holds "dbkey#template#tmplpath#domain"; dbkey names a second appSettings
			// entry that holds the database string.
			string[] vec=cfg.Split('#');
			
			//variabili usate per detectare le eccezioni
			string cnstr=string.Empty;//stringa di connessione
			string tmplmain=string.Empty;//template principale da usare alla consegna
			string tmplpath=string.Empty;//percorso fisico dei template da usare alla consegna
			string domain=string.Empty;//dominio dell'applicazione
			
			//prova se riesce a scompattare il vettore di stringhe
			try
			{
				// Fewer than four fields throws an index error, which the catch below turns into
				// the configuration message.
				cnstr		=ConfigurationSettings.AppSettings[vec[0]];
				tmplmain	=vec[1];
				tmplpath	=vec[2];
				// domain is converted with Convert.ToInt32 only in the Initialize call, outside
				// this try, so a non-numeric value throws from ProcessRequest.
				domain		=vec[3];
			}
			catch
			{
				httpcontext.Response.Write("<h1>Errore di configurazione</h1>\n<h2>Stringa di configurazione applicativa ("+cfg+") non corretta!</h2>\n<hr>\n");
				return;
			}
			
			
			//promuove la classe contesto di esecuzione richiesta a implementazione di webservice
			CoWebService paginamaster=new CoWebService(httpcontext);
			
			//effettua l'inizializzazione
			//permette a IxroVio di restare indipendente dal codice specifico in fase di 
			//promozione da semplice contesto a webservice
			//@cnstr, @template, @baseurl, @tag, @physisbasepath, @webdom
			
			if(!paginamaster.Initialize
				(
				cnstr,
				filename,
				httpcontext.Server.MapPath(tmplmain),
				tmplpath,
				httpcontext.Server.MapPath(tmplpath),
				Convert.ToInt32(domain))
				)
			{
				httpcontext.Response.Write("<h1>Errore di configurazione</h1>\n<h2>Stringa di configurazione: Inizializzazione non riuscita!</h2>\n<hr>\n");
				return;
			}
			
			//esegue il webservice
			try
			{
				//chiama WebExec che attiva ExecSelected con la pagina giusta o con errore
				//oppure costruisce la pagina di default
				//dopo di che consegna la pagina costruita nel template
				paginamaster.WebExec();
			}
			catch (Exception e)
			{
				// in questo caso non si riesce a fare l'output del messaggio di errore con flush
				httpcontext.Response.Write("<h1>Errore</h1>\n<h2>"+e.ToString()+"</h2>\n<hr>\n");
				// Lists whatever WebExec had added to cxt.coll before the exception.
				for( int i=0; i<paginamaster.cxt.coll.Count; i++)
					httpcontext.Response.Write("<p>"+paginamaster.cxt.coll[i]+"</p>\n");
			}
		}

		public void InitModule()
		{
			
		}

		public bool IsReusable
		{
			// One instance may serve many requests; ProcessRequest keeps its state in locals and
			// in a new CoWebService.
			get{return true;}
		}
	}//fine classe
	
}//fine namespace
