/*
 * Renders the results of a lookup popup as HTML table rows. Exec reads cxt.prm and picks one of
 * four query routines. Most of these routines take a typed mask from the request, append "%" to it
 * and bind it to the ? placeholders of a LIKE query. Each routine renders at most 100 rows, with
 * alternating "p"/"d" classes and a link that calls lfOk with the row id. It then stores the rows
 * and a template path in the context. An unmatched prm sets cxt.errormsg and returns false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
namespace IxroVio{
public class CoAppLook
{
public CoAppLook(){ }

/// <summary>
/// Returns whatever the chosen routine returns. For a prm with no case, it builds the error text
/// from the operation description that CoDb.Id2Ds finds for cxt.oid.
/// </summary>
public static bool Exec(IDbConnection conn,CoWebContext cxt) {
	switch(cxt.prm){
	case "comdom":
	case "comres":
	case "ana":    
	case "att":
	case "atterb":
		return exec_look(conn,cxt);
	case "comnas":
	 	return exec_lookext(conn,cxt);
	case "elem":
	 	return exec_lookelem(conn,cxt);
	// The flag decides which activity filter exec_lookdcb adds to its query.
	case "dcbe":
	 	return exec_lookdcb(conn,cxt, true); //referto
	case "dcbf":
	 	return exec_lookdcb(conn,cxt, false); //problema
	}
	cxt.errormsg="L\'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)+" ["+cxt.oid+"] non e\' implementata nel modulo LOOK di questo sistema !";
	return(false);
}

static bool exec_look(IDbConnection conn,CoWebContext cxt){
	string ssql;
	string res=string.Empty;
	// A mask of "ROM" becomes "ROM%", so LIKE matches descriptions that start with ROM. An empty
	// mask becomes "%", which matches every non-null description.
	string sfield=cxt.Read("look_mask")+"%";
	// Each case assigns an ssql that contains one ? placeholder, because one parameter is bound
	// below. The default case returns before any command is created.
	switch(cxt.prm){
	case "comnas":
		ssql="SELECT	id_comune, ds_comune"
			 +" FROM	tt_comune"
			 +" WHERE	ds_comune LIKE ? ORDER BY ds_comune"
			 ;
		break;
	case "comres":
	case "comdom":
	 	ssql="SELECT id_comune, ds_comune"
			 +" FROM tt_comune"
			 +" WHERE	ds_comune LIKE ? and id_ger IS NULL and id_provincia IS NOT NULL"
			 +" ORDER BY ds_comune"
			 ;
		break;
	case "unt":
	 	ssql="SELECT id_unt, ds_unt FROM ts_unt WHERE id_dom="+cxt.dom+" and ds_unt LIKE ? ORDER BY ds_unt";
		break;
	case "ris":
	 	ssql="SELECT id_ris, ds_ris FROM ts_ris WHERE id_dom="+cxt.dom+" and ds_ris LIKE ? ORDER BY ds_ris";
		break;
	case "ana":
	 	// The concatenation of cognome and nome, built by CoDb.opConcat for cxt.dbType, is both
	 	// the displayed column and the filter. ORDER BY 2 sorts by that concatenated text.
	 	ssql="SELECT	id_ana,"+CoDb.opConcat(cxt.dbType,"cognome","nome")
			 +" FROM ta_ana WHERE "+CoDb.opConcat(cxt.dbType,"cognome","nome")+" LIKE ? ORDER BY 2"
			 ;
		break;
	case "att":
	 	ssql="SELECT	id_att, ds_att FROM tp_att"
			 +" WHERE ds_att LIKE ?"
			 +" ORDER BY ds_att"
			 ;
		break;
	case "atterb":
	 	// The join keeps only activities linked in tp_erb to the session's id_unt and id_ris.
	 	// DISTINCT collapses an activity that has several such links into one row.
	 	ssql="SELECT	DISTINCT a.id_att, a.ds_att"
			 +" FROM tp_att a, tp_erb e"
	 	     +" WHERE e.id_att=a.id_att and e.id_unt="+cxt.session.id_unt+" and e.id_ris="+cxt.session.id_ris+" and a.ds_att LIKE ?"
			 +" ORDER BY ds_att"
			 ;
		break;
	case "ctr":
	 	ssql="SELECT	id_ctr, ds_ctr FROM tp_ctr"
			 +" WHERE ds_ctr LIKE ?"
			 +" ORDER BY ds_ctr"
			 ;
		break;
	case "broker":
	 	ssql="SELECT	id_broker, ds_broker || ' (' || type || ',' || use || ')' FROM tb_broker"
			 +" WHERE ds_broker LIKE ? and id_ris="+cxt.session.id_ris
			 +" ORDER BY ds_broker"
			 ;
		break;
	case "urn":
	 	ssql="SELECT	id_urn, ds_urn || ' (' || name || ',' || to_char(port) || ')' FROM tb_urn"
			 +" WHERE ds_urn LIKE ?"
			 +" ORDER BY ds_urn"
			 ;
		break;
	case "tpdoc":
	 	ssql="SELECT	id_tpdoc, ds_tpdoc FROM td_tpdoc"
			 +" WHERE ds_tpdoc LIKE ? and ( id_dom is null or id_dom="+cxt.dom+")"
			 +" ORDER BY ds_tpdoc"
			 ;
		break;
	default:
		cxt.errormsg="Tipologia di ricerca (look) non prevista: "+cxt.prm;
		return(false);
	}
	IDbCommand cmd=conn.CreateCommand();
	cmd.CommandText=ssql;
	IDataParameter par=cmd.CreateParameter();
	// The ? in ssql is bound by position to this one parameter.
	par.ParameterName="?";
	par.Value=sfield;
	cmd.Parameters.Add(par);
	IDataReader rdr=cmd.ExecuteReader();
	int id;
	string ds;
	int count;
	// Reading stops after 100 rows even if more match. count also sets the row class: row 0 gets
	// "p", row 1 "d", row 2 "p".
	for(count=0; count<100 && rdr.Read(); count++){
 	 	id=rdr.GetInt32(0);
	 	// Column 0 is read as a non-null integer id. A null description is shown as empty link
	 	// text.
	 	ds=rdr.IsDBNull(1)? "":rdr.GetString(1);
		res+="<tr class='"+(count%2==0? "p":"d")+"'>";
		// For id 42, the cell gets id "_42" and the link calls lfOk(_42). The description is
		// HTML-encoded.
		res+="<td id='_"+id.ToString()+"'><a href='#' title='scegli' onClick='lfOk(_"+id.ToString()+")'>"+HttpUtility.HtmlEncode(ds)+"</a></td></tr>\n";
	}
	rdr.Close();
	cmd.Parameters.Clear();
	cxt.tmplMain="look\\look.aspx";
	cxt.Write("look_table",res);
	return(true);
}

/// <summary>
/// Follows the same flow as exec_look, with a third column, fisco, shown as its own cell. The "_id"
/// goes on the row instead of the cell, and the output goes to lookext_table and lookext.aspx.
/// </summary>
static bool exec_lookext(IDbConnection conn,CoWebContext cxt){
	string ssql;
	string res=string.Empty;
	string sfield=cxt.Read("look_mask")+"%";
	switch(cxt.prm){
	case "comnas":
            {
                ssql = "SELECT	id_comune, ds_comune, fisco FROM tt_comune";
                ssql += " WHERE ds_comune LIKE ? ORDER BY ds_comune";
                break;
            }
	default:
		cxt.errormsg = "Tipologia di ricerca (lookext) non prevista: " + cxt.prm;
		return(false);
	}
	IDbCommand cmd = conn.CreateCommand();
	cmd.CommandText = ssql;
	IDataParameter par = cmd.CreateParameter();
	par.ParameterName = "?";
	par.Value = sfield;
	cmd.Parameters.Add(par);
	IDataReader rdr = cmd.ExecuteReader();
	int id;
	string ds;
	string fisco;
	int count;
	for(count=0; count<100 && rdr.Read(); count++){
 	 	id=rdr.GetInt32(0);
	 	ds=rdr.IsDBNull(1)? "":rdr.GetString(1);
	 	fisco=rdr.IsDBNull(2)? "":rdr.GetString(2);
		res+="<tr id='_"+id.ToString()+"' class='"+(count%2==0? "p":"d")+"'>";
		res+="<td><a href='#' title='scegli' onClick='lfOk(_"+id.ToString()+")'>"+HttpUtility.HtmlEncode(ds)+"</a></td><td>"+HttpUtility.HtmlEncode(fisco)+"</td></tr>\n";
	}
	rdr.Close();
	cmd.Parameters.Clear();
	cxt.tmplMain="look\\lookext.aspx";
	cxt.Write("lookext_table",res);
	return(true);
}

/// <summary>
/// Works in two steps. First it looks up cd_tab in td_tab to get the table id, its description and
/// an optional stored query. Then it runs that query, or a default one, and renders the element
/// list.
/// </summary>
static bool exec_lookelem(IDbConnection conn,CoWebContext cxt){
	int id_tab=0;
	string ssql=string.Empty,ds_tab=string.Empty,res=String.Empty;
	string cd=	cxt.Read("cd_tab");
	string cd_mask=	cxt.Read("cd_mask");
	string ds_mask=	cxt.Read("ds_mask");
	// An empty cd_tab is rejected through ErrorDefault before the database is touched.
	if(cd.Length==0) {
		cxt.ErrorDefault("Parametro TAB non specificato");
		return false;
	}

	IDbCommand cmd=conn.CreateCommand();
	cmd.CommandText="SELECT	id_tab, ds_tab, query FROM td_tab WHERE cd_tab=?";
	CoDb.AddParam(cmd,"?",cd);
	IDataReader rdr=cmd.ExecuteReader();
	// Only the first matching td_tab row is read. If no row matches, or id_tab is null, id_tab
	// stays 0 and the check below reports the error.
	if(rdr.Read()) {
		if(!rdr.IsDBNull(0)) id_tab=rdr.GetInt32(0);
		if(!rdr.IsDBNull(1)) ds_tab=rdr.GetString(1);
		if(!rdr.IsDBNull(2)) ssql=rdr.GetString(2);
	}
	rdr.Close();
	cmd.Parameters.Clear();
	if(id_tab==0) {
		cxt.ErrorDefault("Parametro TAB non corretto");
		return false;
	}
	// When the stored query is empty or null, this default query filters td_elem by table id and
	// by code prefix. It matches descriptions that start with or contain ds_mask.
	if(ssql.Length==0){
		ssql= "SELECT	id_elem, ds_value, cd_value, nota FROM td_elem WHERE id_tab=" + id_tab;
		ssql+= " and cd_value LIKE ? and (ds_value LIKE ? or ds_value LIKE ?) ORDER BY ds_value";
	}
	
	cmd=conn.CreateCommand();
	cmd.CommandText=ssql;
	// Three values are bound in this order whichever query runs. A ds_mask of "ros" gives "ros%"
	// and "%ros%", and an empty cd_mask gives "%".
	CoDb.AddParam(cmd,"?",cd_mask+"%");
	CoDb.AddParam(cmd,"?",ds_mask+"%");
	CoDb.AddParam(cmd,"?","%"+ds_mask+"%");
	rdr=cmd.ExecuteReader();
	int id;
	string ds,value;
	// The first three columns are taken as id, description and code. Every column from index 3 on
	// (nota, in the default query) gets an extra header named after the reader's field name.
	res="<tr class='reverse'><td><b>Descrizione</b></td><td><b>Codice</b></td>";
	for(int j=3; j<rdr.FieldCount; j++) res+="<td>"+HttpUtility.HtmlEncode(rdr.GetName(j))+"</td>";
	res+="</tr>\n";
	for(int count=0; count<100 && rdr.Read(); count++){
 	 	id=rdr.GetInt32(0);
   		ds = rdr.IsDBNull(1)? "" : rdr.GetString(1);
	 	value = rdr.IsDBNull(2)? "" : rdr.GetString(2);
		res+="<tr id='_"+id.ToString()+"' class='"+(count%2==0? "p" : "d")+"'>";
		res+="<td><a href='#' title='scegli "+id+"' onClick='lfOk(_"+id.ToString()+")'>"+HttpUtility.HtmlEncode(ds)+"</a></td><td>"+HttpUtility.HtmlEncode(value)+"</td>";
		// Extra values are converted with ToString and HTML-encoded. Nulls become empty cells.
		for(int j=3; j<rdr.FieldCount; j++) res+="<td>"+(rdr.IsDBNull(j) ? "" : HttpUtility.HtmlEncode(rdr[j].ToString()))+"</td>";
		res+="</tr>\n";
	}
	rdr.Close();
	cmd.Parameters.Clear();
	cxt.tmplMain="look\\lookelem.aspx";
	cxt.Write("ds_tab",ds_tab);
	cxt.Write("lookelem_table",res);
	return(true);
}

// exec_lookdcb - Estrae i tipi di documenti corrispondenti all'unita operativa
//    - se referto=TRUE estrae quelli legati anche all'attivita' corrente
//    - se referto=FALSE estrae quelli senza il legame riferito all'attivita 

static bool exec_lookdcb(IDbConnection conn,CoWebContext cxt,bool referto){
	string ssql;
	string res=string.Empty;
	// The activity id is used only when referto is true. There is no mask filtering here and no
	// parameter is bound.
	int att=cxt.ReadNumber("id_att");
	ssql="SELECT DISTINCT a.id_tpdoc, b.ds_tpdoc";
	ssql+=" FROM td_dcb a, td_tpdoc b";
	ssql+=" WHERE a.id_unt="+cxt.session.id_unt+" and a.id_tpdoc=b.id_tpdoc";
	// An id_att of 0 keeps document types not tied to any particular activity, alongside those
	// tied to the current one.
	if(referto) ssql+=" and (a.id_att=0 or a.id_att="+att+")";
	else ssql+=" and a.id_att IS NULL";
	ssql+=" ORDER BY 2";
	IDbCommand cmd=conn.CreateCommand();
	cmd.CommandText=ssql;
	IDataReader rdr=cmd.ExecuteReader();
	int id;
	string ds;
	int count;
	for(count=0;count<100 && rdr.Read();count++){
 	 	id=rdr.GetInt32(0);
	 	ds=rdr.IsDBNull(1)?"":rdr.GetString(1);
	 	res+="<tr class='"+(count%2==0?"p":"d")+"'>";
		res+="<td id='_"+id.ToString()+"'><a href='#' title='scegli' onClick='lfOk(_"+id.ToString()+")'>"+HttpUtility.HtmlEncode(ds)+"</a></td></tr>\n";
	}
	rdr.Close();
	cxt.tmplMain="look\\looktpdoc.aspx";
	cxt.Write("looktpdoc_table",res);
	return(true);
}
}
} // namespace IxroVio
