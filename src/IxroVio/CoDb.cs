/*
 * Static database helpers for the web layer: they manage the session row in ts_ses, authorize
 * requests against ts_op, read single values, build HTML option lists, write log and request rows,
 * and produce SQL fragments for the MYSQL or ACCESS dialect. All of them share state through the
 * CoWebContext passed in, especially its SessionInfo. SessionNew or SessionRead fills the user
 * fields, and SessionDefault and SyncCxtApp set the unit, role, application and id_pro.
 * CheckRequest then needs session.id_pro and stores cxt.oid, which WriteOp records. SessionWrite
 * saves the packed session and SessionClose stamps dt_stop.
 */
using System.Data;
using System;
using System.Web;
using System.Security.Cryptography;

namespace IxroVio
{
	public class CoDb
	{
		
	/// <summary>
	/// Matches the request's tag and parameter to an operation allowed for this id_pro or a higher
	/// one, and stores the first id_op found in cxt.oid.
	/// </summary>
	static public bool CheckRequest(IDbConnection conn, CoWebContext cxt)
	{
		bool result=false;
		IDataReader r;
		IDbCommand cmd=conn.CreateCommand();
		// After this line the tag clause always uses "=?": an empty tag becomes "welcome", and a
		// null tag also takes "=?" and is bound as "". For prm, only "" gives "is null", while
		// null is bound as "".
		if(cxt.tag=="") cxt.tag="welcome";
		cmd.CommandText="SELECT id_op FROM ts_op WHERE id_pro>="+cxt.session.id_pro;
		cmd.CommandText+=" and ts_op.req_tag"+((cxt.tag=="")?" is null":"=?");
		// Placeholders are filled by position, so each AddParam must follow the order of its "?"
		// in the text.
		if(cxt.tag!="") AddParam(cmd, "?", cxt.tag==null?"":cxt.tag);
		cmd.CommandText+=" and ts_op.req_prm"+((cxt.prm=="")?" is null":"=?");
		if(cxt.prm!="") AddParam(cmd, "?", cxt.prm==null?"":cxt.prm);

		r=cmd.ExecuteReader();
		if(r.Read())
		{
			cxt.oid=r.GetInt32(0);
			result=true;
		}
		r.Close();
		return(result);
	}

	static public int min(int a, int b){return ((a<b)?a:b);}
	
	static public int max(int a, int b){return ((a<b)?b:a);}

	/// <summary>
	/// Resolves the id_pro that the user is authorized for in an application. An app of 0 falls
	/// back to the session's application, then to 1.
	/// </summary>
	static public bool SyncCxtApp(IDbConnection conn, CoWebContext cxt, int app)
	{
		int id;
		string query;
		//cerca il progetto di cui fare il login
		if(app==0) app=cxt.session.id_app;
		if(app==0) app=1;
		query="SELECT id_pro FROM ts_auth WHERE id_app="+app+" and id_ute="+cxt.uid;
		// GetANumber returns 0 for both no row and NULL, so either one counts as not authorized,
		// and the session is left unchanged.
		id=GetANumber(conn, query);
		if(id==0)
		{
			cxt.ErrorDefault("Errore: Applicazione non autorizzata!");

			return(false);
		}
		cxt.session.id_app=app;
		cxt.session.id_pro=id;
		return(true);
	}

	/// <summary>
	/// Fills the default unit and role from the first row of the user's unit/role pairing in the
	/// current domain, then syncs the application.
	/// </summary>
	static public bool SessionDefault(IDbConnection conn, CoWebContext cxt)
	{
		bool ok=true;
		int uid=Convert.ToInt32(cxt.uid);
		string query="SELECT ts_uteunt.id_unt, ts_uteris.id_ris, ts_untris.id_pro, ts_uteunt.id_pro, ts_uteris.id_pro";
		query+=" FROM ts_uteunt, ts_uteris, ts_unt, ts_ris, ts_untris";
		query+=" WHERE ts_uteunt.id_ute="+uid+" AND ts_uteris.id_ute="+uid;//ho aggiunto gli id_ute
		query+=" AND ts_uteunt.id_unt=ts_unt.id_unt AND ts_uteris.id_ris=ts_ris.id_ris";
		query+=" AND ts_uteunt.id_unt=ts_untris.id_unt AND ts_uteris.id_ris=ts_untris.id_ris";
		query+=" AND ts_unt.id_dom="+cxt.dom+" AND ts_ris.id_dom="+cxt.dom;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(!r.Read())
		{
			//errore, non e' stato impostato il proprio gruppo di lavoro!
			cxt.ErrorDefault("L'utente "+cxt.nickname+" non e' configurato correttamente per accedere in IxroVio!");
			ok=false;
		}
		else
		{
			cxt.session.id_unt=r.GetInt32(0);
			cxt.session.id_ris=r.GetInt32(1);
		}
		r.Close();
		// SyncCxtApp runs only if a unit/role row was found, but the id_ana lookup below runs in
		// any case.
		if(ok) ok=SyncCxtApp(conn, cxt, 0);
		
		query="SELECT MAX(id_ana) FROM ta_anadom WHERE id_dom="+cxt.dom;
		cxt.session.id_ana=GetANumber(conn, query);
		// Falls back to the user's own person id when the domain has no ta_anadom row.
		if(cxt.session.id_ana==0) cxt.session.id_ana=cxt.aid;
		
		return(ok);
	}

	/// <summary>
	/// Opens a new session: it makes a tag, loads the user by fiscal code (tagname), inserts the
	/// ts_ses row and restores the context of the latest closed session.
	/// </summary>
	static public bool SessionNew(IDbConnection conn, CoWebContext cxt)
	{
		int uid=0;
		
		cxt.sid="";
		string abc="QWERTYUIOPLKJHGFDSAZXCVBNM";
		byte[] rb=new byte[16];
		new RNGCryptoServiceProvider().GetBytes(rb);
		// Each random byte is reduced modulo 26 to pick a letter, which gives a 16-letter
		// uppercase tag.
		for (int i = 0; i < 16; i++)
			cxt.sid+=abc[rb[i]%abc.Length];

		//leggo id utente dal db dell' utente
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText="SELECT ts_ute.id_ute, ts_ute.id_ana, ts_ute.id_dom, ta_ana.nome, ta_ana.cognome FROM ta_ana, ts_ute WHERE ta_ana.codicefiscale=?";
		cmd.CommandText+=" and ta_ana.id_ana=ts_ute.id_ana";
		AddParam(cmd, "?", cxt.tagname==null?"":cxt.tagname);
		IDataReader r=cmd.ExecuteReader();
		if(r.Read())
		{
			uid=r.GetInt32(0);
			cxt.uid=Convert.ToString(uid);
			cxt.aid=r.GetInt32(1);
			cxt.dom=r.GetInt32(2);
			cxt.nickname=r.GetString(3)+" "+r.GetString(4);
		}
		else
		{
			r.Close();
			// Returns before any insert when no user matches, so no ts_ses row is created.
			return(false);//errore sessione non trovata!
		}
		r.Close();
		// The same command is reused, so the old parameter must be cleared before the insert's
		// four placeholders are bound.
		cmd.Parameters.Clear();

		cmd.CommandText="INSERT INTO ts_ses (tg_ses, id_ute, dt_start, machine, nickname) VALUES (";
		cmd.CommandText+="?, '"+cxt.uid+"', ?, ?, ? )";

		AddParam(cmd, "?", cxt.sid);
		AddParamDate(cxt, cmd, "?", DateTime.Now);
		AddParam(cmd, "?", cxt.ip==null?"":cxt.ip);
		AddParam(cmd, "?", cxt.nickname);
		cmd.ExecuteNonQuery();

		cmd.Parameters.Clear();

		// Only closed sessions (dt_stop set by SessionClose) count; the newest one's context is
		// unpacked, and otherwise the session fields keep their current values.
		cmd.CommandText="SELECT context FROM ts_ses WHERE id_ute="+uid+" AND dt_stop is not null ORDER BY dt_stop desc";
		r=cmd.ExecuteReader();
		if(r.Read()) cxt.session.FromPack(r.IsDBNull(0)?"":r.GetString(0));
		r.Close();

		return(true);
	}

	/// <summary>
	/// Reloads the user and packed context by session tag. It returns false when the tag is unknown
	/// or the stored fiscal code differs from cxt.tagname, but in the second case the context
	/// fields are already overwritten.
	/// </summary>
	static public bool SessionRead(IDbConnection conn, CoWebContext cxt)
	{
		bool ok=true;
		IDbCommand cmd=conn.CreateCommand();

		cmd.CommandText="SELECT ts_ses.id_ute, ts_ute.id_ana, ts_ute.id_dom, ts_ses.context, ts_ses.nickname, ta_ana.codicefiscale";
		cmd.CommandText+=" FROM ts_ses, ts_ute, ta_ana WHERE ts_ses.tg_ses=? and ts_ses.id_ute=ts_ute.id_ute and ts_ute.id_ana=ta_ana.id_ana";
		AddParam(cmd, "?", cxt.sid==null?"":cxt.sid);
		IDataReader r=cmd.ExecuteReader();
		if(r.Read())
		{
			cxt.uid=Convert.ToString(r.GetInt32(0));
			cxt.aid=r.GetInt32(1);
			cxt.dom=r.GetInt32(2);
			cxt.session.FromPack(r.IsDBNull(3)?"":r.GetString(3));
			cxt.nickname=r.GetString(4);
			string tag=r.GetString(5);
			//controlla be che sia l'utente loggato quello che vuol accedere al context
			if ((tag==null) || (tag.CompareTo(cxt.tagname)!=0)) ok=false;
		}
		else ok=false;
		r.Close();

		return(ok);
	}
	
	static public bool SessionWrite(IDbConnection conn, CoWebContext cxt)
	{
		IDbCommand cmd=conn.CreateCommand();

		// Stores the nine comma-separated ids from ToPack, which SessionRead or SessionNew later
		// unpack with FromPack.
		cmd.CommandText="UPDATE ts_ses SET context='"+cxt.session.ToPack()+"' WHERE tg_ses=?";
		AddParam(cmd, "?", cxt.sid==null?"":cxt.sid);

		cmd.ExecuteNonQuery();

		return(true);
	}

	static public bool SessionClose(IDbConnection conn, CoWebContext cxt)
	{
		IDbCommand cmd=conn.CreateCommand();

		// The date parameter is added first because it fills the first "?".
		cmd.CommandText="UPDATE ts_ses SET dt_stop=? WHERE tg_ses=?";

		//supa' esistono le tr_ ma cmq si deve passare la data
		AddParamDate(cxt, cmd, "?", DateTime.Now);
		AddParam(cmd, "?", cxt.sid==null?"":cxt.sid);
		cmd.ExecuteNonQuery();
		cmd.Parameters.Clear();

		return(true);
	}
	
	/// <summary>
	/// Returns the first column of the first row as an int, or 0 when there is no row or it is
	/// NULL; Convert handles numeric types that MAX may return, such as long or decimal.
	/// </summary>
	static public int GetANumber(IDbConnection conn, string query)
	{
		int result=0;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(r.Read())
			if(!r.IsDBNull(0))
				result=Convert.ToInt32(r.GetValue(0));
		r.Close();
		return(result);
	}
	
	//ultimo id dato per ogni query di massimo: due richieste concorrenti non ricevono mai lo stesso id
	static System.Collections.Generic.Dictionary<string, int> lastIds=new System.Collections.Generic.Dictionary<string, int>();

	/// <summary>
	/// Gives the next id after the table maximum. Example: MAX returns 41, so the id is 42; if 42
	/// was already handed out for the same query text and not yet inserted, 43 is returned. The
	/// dictionary is keyed by exact query text and only covers calls in this process.
	/// </summary>
	static public int NewId(IDbConnection conn, string query)
	{
		lock(lastIds)
		{
			int last, id=GetANumber(conn, query)+1;
			if(lastIds.TryGetValue(query, out last) && last>=id) id=last+1;
			lastIds[query]=id;
			return(id);
		}
	}
	
	/// <summary>
	/// Returns string.Empty when there is no row or the value is NULL.
	/// </summary>
	static public string GetAString(IDbConnection conn, string query)
	{
		string result=string.Empty;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(r.Read())
			if(!r.IsDBNull(0))
				result=r.GetString(0);
		r.Close();
		return(result);
	}
	
	/// <summary>
	/// Returns the current time, not a sentinel, when there is no row or the value is NULL.
	/// </summary>
	static public DateTime GetADate(IDbConnection conn, string query)
	{
		DateTime result=DateTime.Now;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(r.Read())
			if(!r.IsDBNull(0))
				result=r.GetDateTime(0);
		r.Close();
		return(result);
	}
	
	static public bool Exists(IDbConnection conn, string query)
	{
		bool result=false;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		result=r.Read();
		r.Close();
		return(result);
	}
	
	/// <summary>
	/// Builds option tags from column 0 (int id) and column 1 (label, HTML-encoded). Unless
	/// mandatory, a blank option with value 0 comes first.
	/// </summary>
	static public string MakeOptionList(IDbConnection conn, string query, int sel, bool mandatory)
	{
		string result;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(mandatory) result=""; else result="<option value='0'></option>";
		// At most 100 rows are read, and NULL-id rows skipped by continue still count toward the
		// 100.
		for(int i=0;(r.Read()&&i<100);i++)
		{
			if(r.IsDBNull(0)) continue;
			result+="<option value='"+r.GetInt32(0)+"'";
			if(r.GetInt32(0)==sel) result+=" selected='1'";
			result+=">"+(r.IsDBNull(1)?"":HttpUtility.HtmlEncode(r.GetString(1)))+"</option>";
		}
		r.Close();
		return(result);
	}
	
	//da null puo' capitare che il risultato sia "" (ts_op tag)
	static public string MakeOptionList(IDbConnection conn, string query, string sel, bool mandatory)
	{
		string result;
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText=query;
		IDataReader r=cmd.ExecuteReader();
		if(mandatory) result=""; else result="<option value=''></option>";
		for(int i=0;(r.Read()&&i<100);i++)
		{
			if(r.IsDBNull(0)) continue;
			result+="<option value='"+HttpUtility.HtmlEncode(r.GetString(0))+"'";
			if(r.GetString(0)==sel) result+=" selected='1'";
			result+=">"+(r.IsDBNull(1)?"":HttpUtility.HtmlEncode(r.GetString(1)))+"</option>";
		}
		r.Close();
		return(result);
	}
		
	//tipi di messaggio del log (tl_log.type): 1 notifica, 3 eccezione, 10 configurazione
	public class MSG_TYPE
	{
		public const int NOTIFY=1;
		public const int EXCEPTION=3;
	}

	/// <summary>
	/// Inserts a log row whose id comes from NewId, with the user and application taken from the
	/// context; the three placeholders take the date, the message and the ip in that order.
	/// </summary>
	static public bool WriteLog(IDbConnection conn, CoWebContext cxt, string msg, int type)
	{
		int id=NewId(conn, "select max(id_log) from tl_log");
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText="INSERT INTO tl_log (id_log, dt_log, id_ute, id_app, type, param, addr)";
		cmd.CommandText+=" VALUES ("+id+",?,"+cxt.uid+","+cxt.session.id_app+","+type+",?,?)";
		
		AddParamDate(cxt, cmd, "?", DateTime.Now);
		AddParam(cmd, "?", msg);
		AddParam(cmd, "?", cxt.ip==null?"":cxt.ip);

		cmd.ExecuteNonQuery();
		cmd.Parameters.Clear();

		return(true);
	}
	
	/// <summary>
	/// Records the operation found by CheckRequest for this session in ts_req.
	/// </summary>
	static public bool WriteOp(IDbConnection conn, CoWebContext cxt)
	{
		IDbCommand cmd=conn.CreateCommand();
		cmd.CommandText="INSERT INTO ts_req (tg_ses, dt_req, id_op)";
		cmd.CommandText+=" VALUES ( ?, ?, "+cxt.oid+" )";
		
		AddParam(cmd, "?", cxt.sid);
		AddParamDate(cxt, cmd, "?", DateTime.Now);
		
		try
		{
			cmd.ExecuteNonQuery();
		}
		catch(Exception)
		{
			// On any failure it waits one second and inserts once more, marked fl_wait='S' and
			// using "NOSESSION" when there is no session tag; an exception from this second insert
			// propagates.
			System.Threading.Thread.Sleep(1000);
			IDbCommand cmd2=conn.CreateCommand();
			cmd2.CommandText="INSERT INTO ts_req (tg_ses, dt_req, id_op, fl_wait)";
			cmd2.CommandText+=" VALUES (?,?,"+cxt.oid+",'S')";
			
			AddParam(cmd2, "?", cxt.sid==null?"NOSESSION":cxt.sid);
			AddParamDate(cxt, cmd2, "?", DateTime.Now);
			cmd2.ExecuteNonQuery();
			cmd2.Parameters.Clear();
		}
		cmd.Parameters.Clear();

		return(true);
	}

	//attenzione che db.parametri e' l'id delle tabelle e non un codice cf
	static public string Id2Ds(IDbConnection conn, string tag, int id, string dbtype)
	{
		string result=string.Empty;
		// Non-positive ids and tags that are neither three characters nor "op" give an empty
		// string without a query.
		if(id<=0) return(string.Empty);
		if(tag.Length!=3 && tag!="op") return(string.Empty);
		switch(tag)
		{
			// The order of the name parts differs by tag: "ana" gives surname then name, "ute"
			// gives name then surname.
			case "ana": result="SELECT "+opConcat(dbtype, "cognome", "nome")+" FROM ta_ana WHERE id_ana="+id;break;
			case "ute": result="SELECT "+opConcat(dbtype, "nome", "cognome")+" FROM ta_ana a, ts_ute u WHERE u.id_ute="+id+" and u.id_ana=a.id_ana";break;
			case "dom": result="SELECT ds_dom FROM ts_dom WHERE id_dom="+id;break;
			case "pro": result="SELECT ds_pro FROM ts_pro WHERE id_pro="+id;break;
			case "unt": result="SELECT ds_unt FROM ts_unt WHERE id_unt="+id;break;
			case "ris": result="SELECT ds_ris FROM ts_ris WHERE id_ris="+id;break;
			case "att": result="SELECT ds_att FROM tp_att WHERE id_att="+id;break;
			case "ctr": result="SELECT ds_ctr FROM tp_ctr WHERE id_ctr="+id;break;
			case "com": result="SELECT ds_comune FROM tt_comune WHERE id_comune="+id;break;
			case "cap": result="SELECT ds_cap FROM tt_cap WHERE id_cap="+id;break;
			case "app": result="SELECT ds_app FROM ts_app WHERE id_app="+id;break;
			case "op": result="SELECT ds_op FROM ts_op WHERE id_op="+id;break;
			// An unknown three-letter tag returns a readable placeholder such as "Tag: xyz[5]"
			// instead of running a query.
			default: return("Tag: "+tag+"["+id+"]");
		}
		return(GetAString(conn, result));
	}

	static public void AddParam(IDbCommand cmd, string name, string value)
	{
		IDataParameter param = cmd.CreateParameter();
		param.ParameterName = name;
		param.Value = value;
		cmd.Parameters.Add(param);
	}
	static public void AddParam(IDbCommand cmd, string name, int value)
	{
		IDataParameter param = cmd.CreateParameter();
		param.ParameterName = name;
		param.Value = value;
		cmd.Parameters.Add(param);
	}
	static public void AddParam(IDbCommand cmd, string name, double value)
	{
		IDataParameter param = cmd.CreateParameter();
		param.ParameterName = name;
		param.Value = value;
		cmd.Parameters.Add(param);
	}
	/// <summary>
	/// Only this overload sets DbType explicitly; the others let the provider infer the type from
	/// the value.
	/// </summary>
	static public void AddParam(IDbCommand cmd, string name, DateTime value)
	{
		IDataParameter pDate = cmd.CreateParameter();
		pDate.ParameterName = name;
		pDate.DbType=DbType.DateTime;
		pDate.Value = value;
		cmd.Parameters.Add(pDate);
	}

	static public void ex_AddParamDate(IDbCommand cmd, string name, string datevalue)
	{
		IDataParameter pDate = cmd.CreateParameter();
		pDate.ParameterName = name;
		// DateTime.Parse uses the current culture and throws FormatException on text it cannot
		// parse.
		pDate.Value = DateTime.Parse(datevalue);
		cmd.Parameters.Add(pDate);
	}
	
	/// <summary>
	/// The name argument is not used; the parameter is always named "?". MYSQL receives a DateTime,
	/// while ACCESS and any other dbType receive its ToString() text in the current culture.
	/// </summary>
	static public void AddParamDate(CoWebContext cxt, IDbCommand cmd, string name, DateTime value)
	{
		IDataParameter pDate = cmd.CreateParameter();
		pDate.ParameterName = "?";

		switch(cxt.dbType)
		{
			case "MYSQL":
				pDate.Value = value;
				break;
			case "ACCESS":
			default:
				pDate.Value = value.ToString();
				break;
		}
		
		cmd.Parameters.Add(pDate);
	}
	
	static public void AddParamDate(CoWebContext cxt, IDbCommand cmd, string name, string datevalue)
	{
		AddParamDate(cxt, cmd, name, DateTime.Parse(datevalue));
	}
	
	static public void ex_AddParamNow(IDbCommand cmd, CoWebContext cxt)
	{
		IDataParameter pDate = cmd.CreateParameter();
		pDate.ParameterName = "?";

		switch(cxt.dbType)
		{
			case "MYSQL":
				pDate.Value = DateTime.Now;
				break;
			case "ACCESS":
			default:
				pDate.Value = DateTime.Now.ToString();
				break;
		}
		
		cmd.Parameters.Add(pDate);
	}

	//arrangio comodo per tirare fuori concat in modo dipendente dal db
	//concatena due stringhe con uno spazio ma mi sa che non e' standard
	//solo per il tag /
	static public string opConcat(string dbtype, string a, string b)
	{
		// Example: "nome","cognome" gives concat(nome,' ',cognome) for MYSQL, otherwise nome + ' '
		// + cognome.
		switch(dbtype)
		{
			case "MYSQL":
				return("concat("+a+",' ',"+b+")");
			case "ACCESS":
			default:
				return(a+" + ' ' + "+b);
		}
	}

	/// <summary>
	/// Joins ':'-separated SQL expressions without adding separators. Example: "cognome:' ':nome"
	/// gives concat(cognome,' ',nome) or cognome + ' ' + nome. Empty input gives "concat()" for
	/// MYSQL and "" otherwise.
	/// </summary>
	static public string opConcat(string dbtype, string tokenedstrings)
	{
		int i;
		string[] tokenedvettor;
		string result=string.Empty;
		tokenedvettor=tokenedstrings.Split(':');
		switch(dbtype)
		{
			case "MYSQL":
				result="concat(";
				for(i=0;i<tokenedvettor.Length;i++)
				{
					if(i>0) result+=",";
					result+=tokenedvettor[i];
				}
				result+=")";
				break;
			case "ACCESS":
			default:
				for(i=0;i<tokenedvettor.Length;i++)
				{
					if(i>0) result+=" + ";
					result+=tokenedvettor[i];
				}
				break;
		}
		return(result);
	}

}//fine classe
}
