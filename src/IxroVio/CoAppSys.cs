/*
 * Serves the system administration pages. Exec sends an empty prm to the home page, and other
 * values to listings of log entries, sessions and a session's requests, or to deletions of log
 * entries and sessions. Each listing orders rows newest first and renders at most 250 as HTML. It
 * writes the rows, a page title and a template path into the context. Each delete routine runs its
 * DELETE, writes an appmessage reporting the outcome, and then calls the matching listing, so the
 * page shows the updated list.
 */
using System;
using System.Data;
using System.Web;
namespace IxroVio{
public class CoAppSys {

public CoAppSys(){ }

public static bool Exec(IDbConnection conn,CoWebContext cxt) {
	switch(cxt.prm){
		case "" :
			return CoAppWelcome.exec_home(conn,cxt);
		case "log":
			return exec_log(conn,cxt);
		case "logdel":
			return exec_logdel(conn,cxt);
		case "ses":
			return exec_ses(conn,cxt);
		case "sesdel":
			return exec_sesdel(conn,cxt);
		case "req":
			return exec_req(conn,cxt);
	}
	cxt.errormsg="L\'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)+" ["+cxt.oid+"] non e\' implementata nel modulo SYS di questo sistema !";
	return(false);
}

static bool exec_log(IDbConnection conn,CoWebContext cxt){
	int id;
	DateTime dt;
	string ssql,res;
	string dt_stop=cxt.Read("dt_stop");
	IDbCommand cmd=conn.CreateCommand();
	ssql="SELECT l.id_log, l.dt_log, l.id_ute, a.ds_app, l.type, l.param, l.addr";
	ssql+=" FROM tl_log l, ts_app a WHERE l.id_app=a.id_app";
	// dt_stop is optional and goes through DateTime.Parse, which throws on unparsable text. Adding
	// one day and comparing with < keeps every entry on the stop day itself: day D gives the bound
	// D+1 at midnight.
	if(dt_stop.Length>0) {
		ssql+=" and l.dt_log<?";
		IDataParameter par=cmd.CreateParameter();
		par.ParameterName="?";
		par.Value=DateTime.Parse(dt_stop).AddDays(1);
		cmd.Parameters.Add(par);
	}
	ssql+=" ORDER BY l.dt_log DESC";
	cmd.CommandText=ssql;
	IDataReader rdr=cmd.ExecuteReader();
	res="<tr class='reverse'><td>#</td><td>N.ro</td><td>Data Log</td><td>#Utente</td><td>Applicazione</td><td>Tipo</td><td>Info</td><td>IP</td></tr>\n";
	int count;
	// Read runs before the count test, and the loop ends once 250 rows have been rendered.
	for(count=0; rdr.Read() && count<250; count++){
		id=rdr.GetInt32(0);
		dt=rdr.GetDateTime(1);
		// Both the row and the date link call X with the log id and the entry date formatted
		// dd/MM/yyyy.
		res+="<tr class='"+(count%2==0? "p":"d")+"' style='cursor: hand' onclick='X(\""+id+"\",\""+dt.Date.ToString("dd/MM/yyyy")+"\")'>\n";
		res+="<td>"+(count+1)+"</td><td>"+id+"</td>\n";
		res+="<td><a href='#' title='seleziona' onclick='X(\""+id+"\",\""+dt.Date.ToString("dd/MM/yyyy")+"\")'>"+dt.ToString()+"</a></td>\n";
		res+="<td>"+rdr.GetInt32(2)+"</td>\n";
		res+="<td>"+HttpUtility.HtmlEncode(rdr.GetString(3))+"</td>\n";
		res+="<td>"+rdr.GetInt32(4)+"</td>\n";
		res+="<td>"+HttpUtility.HtmlEncode(rdr.GetString(5))+"</td>\n";
		res+="<td>"+HttpUtility.HtmlEncode(rdr.GetString(6))+"</td></tr>\n";
	}
	rdr.Close();
	cxt.Write("log_table",res);
	cxt.Write("page","Log di sistema");
	cxt.Write("template","sys\\logview.aspx");
	return true;
}

static bool exec_logdel(IDbConnection conn,CoWebContext cxt){
	int id,nrec;
	IDbCommand cmd=conn.CreateCommand();
	// A value of 0 from ReadNumber is treated as missing, and the routine stops before any DELETE
	// runs.
	id=cxt.ReadNumber("id_log");
	if(id==0) {
		cxt.errormsg="ID Log Non Specificato!";
		return false;
	}
	cmd.CommandText="DELETE FROM tl_log WHERE id_log="+id;
	nrec=cmd.ExecuteNonQuery();
	// Only an affected-row count of 1 is reported as deleted. Any other count is reported as not
	// found.
	cxt.Write("appmessage","Registrazione LOG # "+id+(nrec==1? " eliminata!":" non trovata!"));
	return(exec_log(conn,cxt));
}

static bool exec_ses(IDbConnection conn,CoWebContext cxt){
	string id;
	DateTime dt;
	string ssql,res;
	string dt_stop=cxt.Read("dt_stop");
	IDbCommand cmd=conn.CreateCommand();
	ssql="SELECT tg_ses, dt_start, dt_stop, machine, nickname, context";
	ssql+=" FROM ts_ses";
	if(dt_stop.Length>0) {
		// The dt_stop bound works as in exec_log. It starts the WHERE clause here because this
		// query has no join condition.
		ssql+=" WHERE dt_start<?";
		IDataParameter par=cmd.CreateParameter();
		par.ParameterName="?";
		par.Value=DateTime.Parse(dt_stop).AddDays(1);
		cmd.Parameters.Add(par);
	}
	ssql+=" ORDER BY dt_start DESC";
	cmd.CommandText=ssql;
	IDataReader rdr=cmd.ExecuteReader();
	res="<tr class='reverse'><td align='center'>#</td><td align='center'>Sessione</td><td align='center'>Data Inizio</td><td align='center'>Data Fine</td><td align='center'>IP</td><td align='center'>Utente</td><td align='center'>Contesto</td></tr>\n";
	for(int count=0; rdr.Read() && count<250; count++){
 	 	id=rdr.GetString(0);
		dt=rdr.GetDateTime(1);
		// The tag is first escaped for a JavaScript string, then HTML-encoded, because it sits
		// inside a single-quoted onclick attribute. Here X takes the date first and the tag
		// second.
		res+="<tr class='"+(count%2==0? "p":"d")+"' style='cursor: hand' onclick='X(\""+dt.Date.ToString("dd/MM/yyyy")+"\",\""+HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(id))+"\")'>\n";
		res+="<td>"+(count+1)+"</td>\n";
		res+="<td><a href='#' title='seleziona' onclick='X(\""+dt.Date.ToString("dd/MM/yyyy")+"\",\""+HttpUtility.HtmlEncode(HttpUtility.JavaScriptStringEncode(id))+"\")' >"+HttpUtility.HtmlEncode(id)+"</a></td>\n";
		res+="<td>"+dt.ToString()+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(2)? "": rdr.GetDateTime(2).ToString())+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(3)? "": HttpUtility.HtmlEncode(rdr.GetString(3)))+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(4)? "": HttpUtility.HtmlEncode(rdr.GetString(4)))+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(5)? "": HttpUtility.HtmlEncode(rdr.GetString(5)))+"</td>\n</tr>";
	}
	rdr.Close();
	cxt.Write("ses_table",res);
	cxt.Write("page","Registro Sessioni");
	cxt.Write("template","sys\\sesview.aspx");
	return true;
}

static bool exec_sesdel(IDbConnection conn,CoWebContext cxt){
	int nrec,lrec;
	string tag=cxt.Read("tg_ses");
	IDbCommand cmd=conn.CreateCommand();
	if(tag==string.Empty) {
		cxt.errormsg="Tag SESSIONE Non Specificato!";
		return false;
	}
	// The session in cxt.sid cannot be deleted from here.
	if(tag.CompareTo(cxt.sid)==0) {
		cxt.errormsg="Non e\' consigliabile cancellare la sessione CORRENTE !";
		return false;
	}
	// Request rows are removed before the session row. The same command and its bound tag serve
	// both DELETE statements.
	cmd.CommandText="DELETE FROM ts_req WHERE tg_ses=?";
	CoDb.AddParam(cmd,"?",tag);
	lrec=cmd.ExecuteNonQuery();
	cmd.CommandText="DELETE FROM ts_ses WHERE tg_ses=?";
	nrec=cmd.ExecuteNonQuery();
	// With nrec 1 and lrec 3 the message reads "eliminata, assieme a 3 dettagli di richiesta!".
	// With lrec 0 it ends after "eliminata!".
	cxt.Write("appmessage","Registrazione SES # "+tag+(nrec==1? " eliminata"+(lrec==0? "!":", assieme a "+lrec+" dettagli di richiesta!"):" non trovata!"));
	return(exec_ses(conn,cxt));
}

static bool exec_req(IDbConnection conn,CoWebContext cxt){
	int id;
	DateTime dt;
	string ssql,res,ses;
	string tr;
	ses=cxt.Read("tg_ses");
	IDbCommand cmd=conn.CreateCommand();
	// A tag whose length is not 16, including an empty one, is replaced by the current session id.
	// The id is written back so that the page carries it.
	if(ses.Length!=16) {
		ses=cxt.sid;
		cxt.Write("tg_ses",ses);
	}
	if(cxt.sid.CompareTo(ses)==0) cxt.Write("msg","(sessione corrente)");
	ssql="SELECT r.id_op, r.dt_req, o.ds_op, o.req_tag, o.req_prm, r.fl_wait";
	ssql+=" FROM ts_req r, ts_op o";
	ssql+=" WHERE r.id_op=o.id_op and r.tg_ses=?";
	ssql+=" ORDER BY r.dt_req DESC";
	cmd.CommandText=ssql;
	CoDb.AddParam(cmd,"?",ses);
	IDataReader rdr=cmd.ExecuteReader();
	res="<tr class='reverse'><td align='center'>#</td><td align='center'>Data Richiesta</td><td align='center'>Operazione</td><td align='center'>Tag</td><td align='center'>Parametro</td></tr>\n";
	for(int count=0; rdr.Read() && count<250; count++){
		id=rdr.GetInt32(0);
		dt=rdr.GetDateTime(1);
		tr=count%2==0? "p":"d";
		// A fl_wait of "S" overrides the alternating class with "x".
		if(!rdr.IsDBNull(5) && rdr.GetString(5)=="S") tr="x";
		res+="<tr class='"+tr+"'>\n";
		res+="<td>"+(count+1)+"</td>\n";
		res+="<td>"+dt.ToString()+"</td>\n";
		res+="<td title='#"+id+"'>"+HttpUtility.HtmlEncode(rdr.GetString(2))+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(3)? "": HttpUtility.HtmlEncode(rdr.GetString(3)))+"</td>\n";
		res+="<td>"+(rdr.IsDBNull(4)? "": HttpUtility.HtmlEncode(rdr.GetString(4)))+"</td>\n</tr>";
	}
	rdr.Close();
	cxt.Write("page","Registro Richieste");
	cxt.Write("req_table",res);
	cxt.Write("template","sys\\reqview.aspx");
	return true;
}

}
} // namespace IxroVio
