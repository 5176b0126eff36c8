using System;
using System.Collections.Specialized;
using System.Web;

namespace IxroVio
{
	public struct SessionInfo
	{
		//id della unita' di default
		public int id_unt;
		//id del ruolo di default
		public int id_ris;
		//applicazioni autorizzate
		public int id_app;
		//distretto dell'utente
		public int id_pro;
		//persona in contesto, paziente fornitore ecc
		public int id_ana;
		//contratto da approvare
		public int id_ctt;
		//prescrizione in uso
		public int id_ctr;
		//prenotazione in uso
		public int id_erz;
		//atto in uso
		public int id_att;
		/// <summary>
		/// Field order must match the indices FromPack reads; id_unt=1, id_ris=2 and the rest 0
		/// packs as "1,2,0,0,0,0,0,0,0".
		/// </summary>
		public string ToPack()
		{
			return(""+id_unt+","+id_ris+","+
			id_app+","+id_pro+","+id_ana+","+id_ctt+","+id_ctr+","+id_erz+","+id_att);
		}
		public void FromPack(string s)
		{
			string[] vec=s.Split(',');
			// Any field count other than nine, including an empty string, resets every id to 0; a
			// non-numeric field makes Convert.ToInt32 throw.
			if(vec.Length==9)
			{
				id_unt=Convert.ToInt32(vec[0]);
				id_ris=Convert.ToInt32(vec[1]);
				id_app=Convert.ToInt32(vec[2]);
				id_pro=Convert.ToInt32(vec[3]);
				id_ana=Convert.ToInt32(vec[4]);
				id_ctt=Convert.ToInt32(vec[5]);
				id_ctr=Convert.ToInt32(vec[6]);
				id_erz=Convert.ToInt32(vec[7]);
				id_att=Convert.ToInt32(vec[8]);
			}
			else
			{
				id_unt=id_ris=id_app=id_pro=id_ana=id_ctt=id_ctr=id_erz=id_att=0;
			}
		}
	}
	
	public class CoWebContext
	{
		public string 		sid;//sessione
		public string 		uid;//id utente-sessione
		public string 		tag;//id operazione
		public string 		prm;//parametro dell'operazione
		public HttpContext 	http;//wrapper
		public HttpRequest 	req;//wrapper
		public HttpResponse res;//wrapper
		public string 		ip;//ip della macchina da cui arriva
		public string 		nickname;//nome descrittivo dell' utente
		public string 		tagname;//codice fiscale utente senza estensioni
		public int 			aid;//id persona
		public int 			dom;//dominio attivo
		public int 			oid;//id operazione
		public SessionInfo 	session;
		public string 		errormsg;//messaggio di errore ancora non visualizzato
		public NameValueCollection 	coll;//qui verrano salvate le variabili dell'applicazione
		public NameValueCollection 	all;//qui dentro verranno inserite le request in GET e POST
		public string dbType;
		public string tmplMain;
		public string tmplPath;
		public string resLogicalPath;
		public string resPhysicalPath;

		public CoWebContext()
		{
			session=new SessionInfo();
			coll=new NameValueCollection();
			all=new NameValueCollection();
		}

		public bool Exists(string key)
		{
			return(coll.Get(key)!=null);
		}

		public string Read(string key)
		{
			string value=coll.Get(key);
			return(value!=null?value:string.Empty);
		}

		public int ReadNumber(string key)
		{
			string value=coll.Get(key);
			// Missing, empty and unparseable values all read as 0, so 0 cannot be told apart from
			// absent.
			if(value==null || value.Length==0) return(0);
			try
			{
				return(int.Parse(value));
			}
			catch(Exception)
			{
				return(0);
			}
		}

		public void Write(string key, string value)
		{
			// Set replaces any earlier value for the key instead of appending.
			coll.Set(key, value);
		}

		public void Write(string key, int value)
		{
			// Zero is stored as an empty string, which ReadNumber turns back into 0 and Exists
			// still reports as present.
			coll.Set(key, value==0?"":Convert.ToString(value));
		}

		public void Write(string key, DateTime value)
		{
			// The "/" in this format becomes the current culture's date separator.
			coll.Set(key, value.ToString("dd/MM/yyyy"));
		}

		public void Delete(string key)
		{
			coll.Remove(key);
		}

		/*
		 * procedura da usare per formattare i messaggi correttamente
		*/
		public void ErrorDefault(string msg)
		{
			//salva l'errore solo se si stanno ancora scatenando errori o avvisi precedenti
			//in questo modo accuso solo il piu' importante avvenuto chiamando questa procedura
			if(errormsg==null || errormsg==string.Empty)
				errormsg=msg;

		}
	}//fine classe

}//fine namespace
