/*
 * Handles the web operations on ta_ana records: searching and listing them, editing and saving
 * them, linking them to the current domain, and building an XML card of their related td_fas and
 * tp_erz rows. Exec chooses the handler from cxt.prm. Each handler reads request values through
 * cxt.Read/ReadNumber and hands its results to the page by writing "page", "template" and data
 * keys into the context. Save, import and edit chain into one another, so a save ends by reloading
 * the same record into the edit form. The session's id_ana is shared state: edit, import and card
 * set it, and card falls back to it when the request carries no id.
 */
using System;
using System.Data;
using System.Web;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;


namespace IxroVio
/// <summary>
/// Application class for  'Ana'.
/// </summary>
{
	public class CoAppAna
	{
		/// <summary>
		/// Returns the handler's result; false means an error message has been set in cxt. An empty
		/// cxt.prm behaves like "search", and any unknown value builds an error text from the
		/// CoDb.Id2Ds description of cxt.oid.
		/// </summary>
		public static bool Exec(IDbConnection conn , CoWebContext cxt)
		{
		  switch ( cxt.prm )
		  {
		     case "": case "search" : return exec_search(conn,cxt) ;
		     case "list"  : return exec_list(conn,cxt) ;
		     case "edit"  : return exec_edit(conn,cxt) ;
		     case "import": return exec_import(conn,cxt) ;
		     case "save"  : return exec_save(conn,cxt) ;
		     case "card"  : return exec_card(conn,cxt) ;
	             default: cxt.errormsg="L'operazione "+CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType)+
	  		 " ["+cxt.oid+"] non e' implementata nel modulo ANA di questo sistema !" ;
		         return false ;
		  }
		}
		//---------------------------------------------------------------------
		public static string cfComCode ( IDbConnection conn , int id_comnas )
		{
		  // id_comnas is a plain int concatenated into the SQL text, so no quoting is needed; the
		  // returned fisco string goes into cf_comnas on the edit page.
		  string _sql = "select fisco from tt_comune "+
		    "where id_comune="+ id_comnas ;
		  return CoDb.GetAString(conn,_sql);
		}
		//---------------------------------------------------------------------
		public static int cttCurrent ( IDbConnection conn , CoWebContext cxt , int id_ana )
		{
		  // Zero and negative ids return -1 at once, without touching tp_ctt.
		  if (id_ana <= 0 ) return -1 ;
		  // A tp_ctt row with a null dt_fine counts as the current one for this id_ana.
		  string _sql = "SELECT id_ctt FROM tp_ctt WHERE id_ana="+id_ana+" and dt_fine IS NULL";
		  int ret = CoDb.GetANumber(conn,_sql) ;
	          // A result of 0 is taken to mean no open row, so a new one is created here and its
	          // id is returned in its place.
	          if (ret==0)
	          {
		    // The new id comes from CoDb.NewId given the max(id_ctt) query. Both ? placeholders
		    // get DateTime.Now, so dt_inizio and dt_reg are the same instant, and id_ute is
		    // cxt.uid.
		    ret=CoDb.NewId(conn, "SELECT max(id_ctt) FROM tp_ctt");
		    IDbCommand _cmd = conn.CreateCommand();
		    _sql = "INSERT INTO tp_ctt ( id_ctt, dt_inizio, id_ana, id_ute, dt_reg )" +
		      " VALUES ("+ret+",?,"+id_ana+","+cxt.uid+",?)";
		    _cmd.CommandText=_sql;
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Now) ;
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Now) ;
		    _cmd.ExecuteNonQuery();
		  }
		  return ret ;
		}
		//---------------------------------------------------------------------
		public static string appAnaGet ( IDbConnection conn , CoWebContext cxt , int id_ana  )
		{
		   IDbCommand _cmd ;
		   IDataReader _r;
		   string _rs;
		   string ret=String.Empty; 
		   // Id 0 returns an empty element without querying. Any other value, negative included,
		   // goes to the database.
		   if(id_ana == 0)
		   {
			ret = "<ana id='0'/>" ;
			return ret;
		   };
		   _rs="SELECT cognome,nome,sesso,dt_nascita,id_comnas,codicefiscale"+	
		   ",indirizzores,id_capres,id_comres,indirizzodom,id_capdom,id_comdom"+
		   ",email,telefono" ;
		   _rs += " FROM ta_ana WHERE id_ana="+id_ana;      
	           _cmd=conn.CreateCommand();
	           _cmd.CommandText=_rs;
		   _r=_cmd.ExecuteReader();
		   // If no row is found, an error is set through cxt.ErrorDefault and an empty string is
		   // returned, not an ana element.
		   if(!_r.Read())
		   {
		        cxt.ErrorDefault("Anagrafica inesistente!");
			_r.Close();
			return ret ;
		   }
		   // Null columns become "" for strings and 0 for ids. A 0 id still produces an element
		   // with id='0' and the Id2Ds text for 0.
		   string _cognome = _r.IsDBNull(0)? "" : _r.GetString(0) ;
		   string _nome = _r.IsDBNull(1)? "" : _r.GetString(1) ;
		   string _sesso = _r.IsDBNull(2)? "" : _r.GetString(2) ;
		   string _dt_nascita = _r.IsDBNull(3)? "" : _r.GetDateTime(3).ToString("dd/MM/yyyy") ;
		   int _id_comnas = _r.IsDBNull(4)? 0 : _r.GetInt32(4) ;
		   string _codicefiscale = _r.IsDBNull(5)? "" : _r.GetString(5) ;
		   string _indresidenza = _r.IsDBNull(6)? "" : _r.GetString(6) ;
		   int _id_capres = _r.IsDBNull(7)? 0 : _r.GetInt32(7) ;
		   int _id_comres = _r.IsDBNull(8)? 0 : _r.GetInt32(8) ;
		   string _inddomicilio = _r.IsDBNull(9)? "" : _r.GetString(9) ;
		   int _id_capdom = _r.IsDBNull(10)? 0 : _r.GetInt32(10) ;
		   int _id_comdom = _r.IsDBNull(11)? 0 : _r.GetInt32(11) ;
		   string _email = _r.IsDBNull(12)? "" : _r.GetString(12) ;
		   string _telefono = _r.IsDBNull(13)? "" : _r.GetString(13) ;
		   // The reader is closed before the Id2Ds lookups below, which run on the same
		   // connection.
		   _r.Close();
		   ret = "<ana id='"+id_ana+"'>" ;
		   ret += "<codicefiscale>"+HttpUtility.HtmlEncode(_codicefiscale)+"</codicefiscale>" ;
		   ret += "<cognome>"+HttpUtility.HtmlEncode(_cognome)+"</cognome>" ;
		   ret += "<nome>"+HttpUtility.HtmlEncode(_nome)+"</nome>" ;
		   ret += "<sesso>"+HttpUtility.HtmlEncode(_sesso)+"</sesso>" ;
		   // The birth date is not HTML-encoded because it is already formatted as dd/MM/yyyy
		   // digits.
		   ret += "<dt_nascita>"+_dt_nascita+"</dt_nascita>" ;
		   ret += "<comnas id='"+_id_comnas+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"com",
		                              _id_comnas, cxt.dbType))+"</comnas>" ;
		   ret += "<comres id='"+_id_comres+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"com",
		                              _id_comres, cxt.dbType))+"</comres>" ;
		   ret += "<indres>"+HttpUtility.HtmlEncode(_indresidenza)+"</indres>" ;
		   ret += "<capres id='"+_id_capres+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"cap",
		                              _id_capres, cxt.dbType))+"</capres>" ;
		   ret += "<comdom id='"+_id_comdom+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"com",
		                              _id_comdom, cxt.dbType))+"</comdom>" ;
		   ret += "<inddom>"+HttpUtility.HtmlEncode(_inddomicilio)+"</inddom>" ;
		   ret += "<capdom id='"+_id_capdom+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"cap",
		                              _id_capdom, cxt.dbType))+"</capdom>" ;
		   ret += "<email>"+HttpUtility.HtmlEncode(_email)+"</email>" ;
		   ret += "<telefono>"+HttpUtility.HtmlEncode(_telefono)+"</telefono>" ;
		   ret += "</ana>" ;
		   return ret ;
		}
		//---------------------------------------------------------------------
		/* level value description.
		          1      'globale'
		          2      'dominio'
		          3      'unita'   NB: 3 e' il default e il massimo, sono vietati i valori superiori o uguali a 4
		*/
		public static string appAnaGetCard ( IDbConnection conn , CoWebContext cxt , int id_ana , int level, string dt_inizio, string dt_fine )
		{
		  // Out-of-range levels are clamped to 3, not rejected. For example, 0 or 7 becomes 3, so
		  // callers always get the narrowest unit-level card.
		  if (level<1 || level>3 ) level=3 ;
		  int max ;
		  string _rs,ret ;
		  IDbCommand _cmd ;
		  IDataReader _r ;
		  // The date strings are placed in the attributes exactly as received, whether or not they
		  // were used as filters.
		  ret = "<card level='"+level+"' dt_start='"+dt_inizio+"' dt_stop='"+dt_fine+"'>\n" ;
		  ret +="<ana id='"+id_ana+"'>"+HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"ana",id_ana, cxt.dbType))+"</ana>\n" ;
		  _cmd=conn.CreateCommand();
		  _rs = "SELECT f.id_fas, f.fl_stato, f.dt_inizio, f.dt_fine, f.id_unt, u.ds_unt, f.ds_fas" ;
		  _rs+=" FROM td_fas f, ts_unt u" ;
		  _rs+=" WHERE f.id_ana="+id_ana+" and f.id_unt=u.id_unt" ;
		  // Level 2 keeps units in domain cxt.dom, and level 3 keeps only the session's unit. Both
		  // exclude rows whose fl_stato is 'A', which only level 1 shows.
		  if(level==2)  _rs+=" and u.id_dom="+cxt.dom ;
		  if(level==3)  _rs+=" and u.id_unt="+cxt.session.id_unt ;
		  if(level>1)    _rs+=" and (f.fl_stato is null or f.fl_stato<>'A')" ;
		  // A date bound is applied only when the string is exactly 10 characters long. Any other
		  // length, including empty, means no bound on that side.
		  if(dt_inizio.Length==10)
		  {
		    _rs +=" and f.dt_inizio>=?" ;
		    // The parameters are positional "?" marks, so AddParamDate calls must happen in the
		    // same order as the placeholders appear in the SQL text.
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Parse(dt_inizio)) ;
		  }
		  if(dt_fine.Length==10)
		  {
		    _rs +=" and f.dt_inizio<=?" ;
		    // One day is added to the end date, so rows starting at any time during the end day
		    // are still below the bound.
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Parse(dt_fine).AddDays(1)) ;
		  }
		  _rs+=" ORDER BY f.dt_inizio DESC" ;
		  _cmd.CommandText=_rs;
		  _r=_cmd.ExecuteReader();
		  max=0;
		  // The pre-increment stops reading after 50 rows. On the 51st test, max becomes 51 and
		  // Read is never called, so older rows beyond the newest 50 are dropped.
		  while(++max<=50 &&  _r.Read())
		  {
		      // The id, unit id and unit description are read without null checks, while state,
		      // dates and description are checked.
		      ret+= "<fas id='"+_r.GetInt32(0)+"'" ;
		      ret+=" state='"+( _r.IsDBNull(1)? "" : _r.GetString(1))+"'";
		      ret+=" dt_start='"+( _r.IsDBNull(2)? "" : _r.GetDateTime(2).ToString("ddd dd/MM/yyyy"))+"'";
		      ret+=" dt_stop='"+( _r.IsDBNull(3)? "" : _r.GetDateTime(3).ToString("ddd dd/MM/yyyy"))+"'";		    
 		      ret+=">\n";
		      ret+="<unt id='"+_r.GetInt32(4)+"'>"+
		          HttpUtility.HtmlEncode(_r.GetString(5).Trim())+"</unt>\n";
		      ret+="<des>"+(_r.IsDBNull(6)?"":HttpUtility.HtmlEncode(_r.GetString(6).Trim()))+"</des>\n" ;
		      ret+="</fas>\n" ;
		  }
	          _r.Close();
		  // A fresh command is created so the td_fas date parameters do not carry over. This query
		  // adds its own parameters again in placeholder order.
		  _cmd=conn.CreateCommand();
		  _rs ="SELECT e.id_erz,e.fl_stato,e.dt_inizio,e.dt_fine" ;
		  _rs+=",e.id_unt,u.ds_unt,e.id_ris,r.ds_ris,e.id_att,a.ds_att,e.id_ctr,c.ds_ctr" ;
		  _rs+=" FROM tp_erz e, ts_unt u, ts_ris r, tp_att a, tp_ctr c";
		  _rs+=" WHERE e.id_ana="+id_ana+" and e.id_att=a.id_att and e.id_ctr=c.id_ctr" 
		      +" and e.id_unt=u.id_unt and e.id_ris=r.id_ris";
		  if(dt_inizio.Length==10)
		  {
		    _rs +=" and e.dt_inizio>=?" ;
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Parse(dt_inizio)) ;
		  }
		  if(dt_fine.Length==10)
		  {
		    _rs +=" and e.dt_inizio<=?" ;
		    CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Parse(dt_fine).AddDays(1)) ;
		  }
	          // The level filters add no placeholders, so appending them after the date conditions
	          // leaves the parameter order intact.
	          if(level==2)  _rs+=" and u.id_dom="+cxt.dom ;
	          if(level==3)  _rs+=" and u.id_unt="+cxt.session.id_unt ;
	          if(level>1)    _rs+=" and (e.fl_stato is null or e.fl_stato<>'A')" ;
		  _rs+=" ORDER BY e.dt_inizio DESC" ;
		  _cmd.CommandText=_rs;
		  _r=_cmd.ExecuteReader();
		  max=0;
		  // Up to 100 tp_erz rows are read, newest first. Unlike td_fas, their dates include the
		  // time of day.
		  while(++max<=100 &&  _r.Read())
		  {
		      ret+= "<erz id='"+_r.GetInt32(0)+"'" ;
		      ret+=" state='"+( _r.IsDBNull(1)? "" : _r.GetString(1))+"'";
		      ret+=" dt_start='"+( _r.IsDBNull(2)? "" : _r.GetDateTime(2).ToString("ddd dd/MM/yyyy-HH:mm"))+"'";
		      ret+=" dt_stop='"+( _r.IsDBNull(3)? "" : _r.GetDateTime(3).ToString("ddd dd/MM/yyyy-HH:mm"))+"'";		    
		      ret+=">\n";
		      ret+="<unt id='"+_r.GetInt32(4)+"'>"+HttpUtility.HtmlEncode(_r.GetString(5).Trim())+"</unt>\n";
		      ret+="<ris id='"+_r.GetInt32(6)+"'>"+HttpUtility.HtmlEncode(_r.GetString(7).Trim())+"</ris>\n";
		      ret+="<att id='"+_r.GetInt32(8)+"'>"+HttpUtility.HtmlEncode(_r.GetString(9).Trim())+"</att>\n";
		      ret+="<ctr id='"+_r.GetInt32(10)+"'>"+HttpUtility.HtmlEncode(_r.GetString(11).Trim())+"</ctr>\n";
		      ret+="</erz>\n" ;
		  }
		  _r.Close();
		  ret+="</card>\n" ;
		  return ret ;
		}		                                                                  
		//---------------------------------------------------------------------
		private static bool exec_search ( IDbConnection conn , CoWebContext cxt )
		{
		  // Only selects the search form and its title; no database access.
		  cxt.Write("page","Ricerca in anagrafe");
		  cxt.Write("template","ana\\anasearch.aspx");
		  return true ;
		}
		//---------------------------------------------------------------------
		private static bool exec_list ( IDbConnection conn , CoWebContext cxt )
		{
		  int max ;
		  string _rs ;
                  IDbCommand _cmd=conn.CreateCommand();
	          bool global = false;
	          // Any non-empty "global" value searches all of ta_ana. Otherwise the join with
	          // ta_anadom limits results to records linked to domain cxt.dom.
	          if(cxt.Read("global").Length > 0) global = true;
		  _rs = "SELECT ta_ana.id_ana, cognome, nome, dt_nascita, codicefiscale, telefono, email" ;
		  if(global) _rs+= " FROM ta_ana WHERE 1=1" ;
		  else _rs+=" FROM ta_ana, ta_anadom WHERE ta_ana.id_ana=ta_anadom.id_ana and ta_anadom.id_dom="+cxt.dom ;
		  string tmp ;
		  if ((tmp = cxt.Read("codicefiscale")).Length > 0)
		  {
		      // Fiscal code, surname and name match as prefixes through a trailing % unless the
		      // matching exact flag is set. Each condition adds its parameter in the same order as
		      // its placeholder.
		      _rs += " and codicefiscale like ?";
		      CoDb.AddParam(_cmd,"?",tmp+"%") ;
		  }
		  if ((tmp = cxt.Read("cognome")).Length > 0)
		  {
		         if(cxt.Read("exactcognome").Length>0) { _rs += " and cognome=?"; CoDb.AddParam(_cmd,"?",tmp) ; }
		         else   { _rs += " and cognome like ?"; CoDb.AddParam(_cmd,"?",tmp+"%") ; }
		  }
		  if ((tmp = cxt.Read("nome")).Length > 0)
		  {
		         if(cxt.Read("exactnome").Length>0) { _rs += " and nome=?"; CoDb.AddParam(_cmd,"?",tmp) ; }
		         else   { _rs += " and nome like ?"; CoDb.AddParam(_cmd,"?",tmp+"%") ; }
		  }
		  if ((tmp = cxt.Read("sesso")).Length > 0)    { _rs += " and sesso=?"; CoDb.AddParam(_cmd,"?",tmp) ; }
		  // The birth date filter is applied only for a 10-character value and is matched for
		  // equality.
		  if((tmp = cxt.Read("dt_nascita")).Length==10)
		  {
		    _rs += " and dt_nascita=?" ;
		    CoDb.AddParamDate(cxt,_cmd,"?",tmp) ;
		  }
		  int id_comnas ;
		  if ((id_comnas = cxt.ReadNumber("id_comnas"))>0)         _rs += " and id_comnas="+id_comnas ;
		  _rs+=" ORDER BY cognome, nome" ;
		  string _res=String.Empty;
		  _cmd.CommandText=_rs;
		  IDataReader _r=_cmd.ExecuteReader();
		  
		  // At most 100 rows are rendered. Rows alternate class 'p' and 'd' by index: row 0 gets
		  // p, row 1 gets d, row 2 gets p again.
		  for (max=0; max<100 && _r.Read(); max++)
		  {
		    _res+= "<tr class='"+((max%2==0)?"p":"d")+"'>\n";
		    // The two links pass the numeric id_ana to the page's C and X scripts.
		    _res+="<td><a title='seleziona' href='#' onclick='C("+ _r.GetInt32(0)+")'>"+
		          	"<img border='0' src='../res/seleziona.gif'/></a></td>\n";
		    _res+="<td><a title='dettaglio' href='#' onclick='X("+ _r.GetInt32(0)+")'>";
		    _res+=(_r.IsDBNull(1)? "" : HttpUtility.HtmlEncode(_r.GetString(1)))+"</a></td>\n";
		    _res+="<td>"+(_r.IsDBNull(2)? "" : HttpUtility.HtmlEncode(_r.GetString(2)))+"</td>\n";
		    _res+="<td>"+(_r.IsDBNull(3)? "" : _r.GetDateTime(3).Date.ToString("dd/MM/yyyy"))+"</td>";
		    _res+="<td>"+(_r.IsDBNull(4)? "" : HttpUtility.HtmlEncode(_r.GetString(4)))+"</td>\n";
		    _res+="<td>"+(_r.IsDBNull(5)? "" : HttpUtility.HtmlEncode(_r.GetString(5)))+"</td>\n";
		    _res+="<td>"+(_r.IsDBNull(6)? "" : HttpUtility.HtmlEncode(_r.GetString(6)))+"</td>\n</tr>" ;
		  }
		  _r.Close();
		  _cmd.Parameters.Clear();
		  // An empty _res means no rows matched, which switches to one of the fallbacks below.
		  if(_res.Length>0)
		  {
		    cxt.Write("page",global?"Esito della ricerca in Anagrafe Estesa":"Esito della ricerca");
		    cxt.Write("template","ana\\analist.aspx");
		    cxt.Write("ana_list",_res);
		  }
		  else
		  {
		    // With no local hits, a session id_pro of 2 or less reopens the search with "global"
		    // set to "X". Any other user, or a search that was already global, is sent to the
		    // insert form instead.
		    if(!global&&cxt.session.id_pro<=2) // nessun risultato alla ricerca anagrafica locale, cerca in globale
		    {
		      cxt.Write("global","X");
		      cxt.Write("page","Ricerca Estesa");
		      cxt.Write("template","ana\\anasearch.aspx");
		    }
		    else
		    {
			      // The address and contact keys are cleared so the insert form starts blank. The
			      // search fields such as name and fiscal code keep their values.
			      cxt.Write("indirizzores","");
			      cxt.Write("id_capres","");
			      cxt.Write("id_comres","");
			      cxt.Write("indirizzodom","");
			      cxt.Write("id_capdom","");
			      cxt.Write("id_comdom","");
			      cxt.Write("telefono","");
			      cxt.Write("email","");
			      cxt.Write("ds_capres","");
			      cxt.Write("ds_comres","");
			      cxt.Write("ds_capdom","");
			      cxt.Write("ds_comdom","");
      		      cxt.Write("page","Inserimento in Anagrafe");
		      cxt.Write("template","ana\\anaedit.aspx");
	            }
	            // The birth place description is filled on both fallback paths so the reopened
	            // form can show it.
	            if ((id_comnas = cxt.ReadNumber("id_comnas"))> 0)     
	            	cxt.Write("ds_comnas",CoDb.Id2Ds(conn,"com",id_comnas, cxt.dbType)) ;
	            else
	            	cxt.Write("ds_comnas","") ;
		  }
		  return true ;
		}
		//---------------------------------------------------------------------
		private static bool exec_edit ( IDbConnection conn , CoWebContext cxt )
		{
		  int id_ana,id;
	          string _rs;
                  IDbCommand _cmd=conn.CreateCommand();
		  // Only a positive id_ana loads a record. Otherwise the form opens for a new entry using
		  // whatever values the context already holds.
		  if ((id_ana = cxt.ReadNumber("id_ana"))> 0)
		  { 
		    _rs="SELECT codicefiscale, cognome, nome, sesso, dt_nascita, id_comnas";
		    _rs+=", indirizzores, id_capres, id_comres, indirizzodom, id_capdom, id_comdom";
		    _rs+=", email, telefono FROM ta_ana WHERE id_ana="+id_ana ;
	            _cmd.CommandText=_rs;
		    IDataReader _r=_cmd.ExecuteReader();
		    if(_r.Read())
		    {
		      cxt.Write("id_ana",Convert.ToString(id_ana));
		      cxt.Write("codicefiscale",_r.IsDBNull(0)?"":HttpUtility.HtmlEncode(_r.GetString(0)));
		      cxt.Write("cognome",_r.IsDBNull(1)?"":HttpUtility.HtmlEncode(_r.GetString(1)));
		      cxt.Write("nome",_r.IsDBNull(2)?"":HttpUtility.HtmlEncode(_r.GetString(2)));
		      cxt.Write("sesso",_r.IsDBNull(3)?"":HttpUtility.HtmlEncode(_r.GetString(3)));
		      // The birth date is written as a DateTime with its time cleared, not as formatted
		      // text.
		      if(_r.IsDBNull(4)) cxt.Write("dt_nascita","");
		      else cxt.Write("dt_nascita",_r.GetDateTime(4).Date);
		      cxt.Write("id_comnas",_r.IsDBNull(5)?0:_r.GetInt32(5));
		      cxt.Write("indirizzores",_r.IsDBNull(6)?"":HttpUtility.HtmlEncode(_r.GetString(6)));
		      cxt.Write("id_capres",_r.IsDBNull(7)?0:_r.GetInt32(7));
		      cxt.Write("id_comres",_r.IsDBNull(8)?0:_r.GetInt32(8));
		      cxt.Write("indirizzodom",_r.IsDBNull(9)?"":HttpUtility.HtmlEncode(_r.GetString(9)));
		      cxt.Write("id_capdom",_r.IsDBNull(10)?0:_r.GetInt32(10));
		      cxt.Write("id_comdom",_r.IsDBNull(11)?0:_r.GetInt32(11));
		      cxt.Write("email",_r.IsDBNull(12)?"":HttpUtility.HtmlEncode(_r.GetString(12)));
		      cxt.Write("telefono",_r.IsDBNull(13)?"":HttpUtility.HtmlEncode(_r.GetString(13)));
		    }
		    else
		    {
		      // An id with no matching row ends with an error, and no template is chosen.
		      cxt.errormsg="Codice Anagrafico Errato !";
		      _r.Close();
		      return false;
		    }
		    _r.Close();
		    // The record becomes the session's current id_ana only if it is already linked to the
		    // current domain. Otherwise "importa" is set to "S" and the session is left unchanged.
		    if(CoDb.Exists(conn,"SELECT id_ana FROM ta_anadom WHERE id_dom="+cxt.dom+" and id_ana="+id_ana))
		      cxt.session.id_ana=id_ana;
		    else cxt.Write("importa","S");
		  }
		  // The description lookups run for each id that cxt.ReadNumber yields as positive,
		  // whether or not a record was loaded above. Birth place also gets its fisco code.
		  if ((id = cxt.ReadNumber("id_comnas"))> 0)  
		     {
		       cxt.Write("ds_comnas",CoDb.Id2Ds(conn,"com",id, cxt.dbType)) ;
		       cxt.Write("cf_comnas",cfComCode(conn,id)) ;
		     }
		  if ((id = cxt.ReadNumber("id_capres"))> 0)     cxt.Write("ds_capres",CoDb.Id2Ds(conn,"cap",id, cxt.dbType)) ;
		  if ((id = cxt.ReadNumber("id_comres"))> 0)     cxt.Write("ds_comres",CoDb.Id2Ds(conn,"com",id, cxt.dbType)) ;
		  if ((id = cxt.ReadNumber("id_capdom"))> 0)     cxt.Write("ds_capdom",CoDb.Id2Ds(conn,"cap",id, cxt.dbType)) ;
		  if ((id = cxt.ReadNumber("id_comdom"))> 0)     cxt.Write("ds_comdom",CoDb.Id2Ds(conn,"com",id, cxt.dbType)) ;
		  // An id_ana of 0 gives the insertion title; any other value gives the edit title.
		  cxt.Write("page",id_ana==0?"Inserimento nuova anagrafica":"Modifica dati anagrafici");
		  cxt.Write("template","ana\\anaedit.aspx");
		  return true ;
		}
		//---------------------------------------------------------------------
		private static bool exec_import ( IDbConnection conn , CoWebContext cxt )
		{
		  IDbCommand _cmd=conn.CreateCommand();
		  int id_ana ;
		  // Only 0 is rejected here. The link row is then inserted, and exec_edit reloads the
		  // record into the form.
		  if ((id_ana = cxt.ReadNumber("id_ana"))==0)
		    {
		      cxt.errormsg="Codice Anagrafico Non Specificato !";
		      return false;
		    }
		  // A record already linked to this domain is refused, so the ta_anadom pair is never
		  // inserted twice.
		  if(CoDb.Exists(conn,"SELECT id_ana FROM ta_anadom WHERE id_dom="+cxt.dom+" and id_ana="+id_ana))
		    {
		      cxt.errormsg="Codice Anagrafico Già Nel Dominio !";
		      return false;
		    }
		  _cmd.CommandText="INSERT INTO ta_anadom (id_ana, id_dom) VALUES ("+id_ana+", "+cxt.dom+")";
		  _cmd.ExecuteNonQuery();
		  cxt.session.id_ana=id_ana;
		  return exec_edit(conn,cxt) ;
		}
		//---------------------------------------------------------------------
		private static bool exec_save ( IDbConnection conn , CoWebContext cxt )
		{
		    bool isNew = false ;
		    int id_ana,id_comnas,id_capres,id_comres,id_capdom,id_comdom;
		    string _sql,values,_cognome,_nome,_codicefiscale,_sesso,_dt_nascita,_indres,_inddom,_email,_telefono;
		    IDbCommand _cmd=conn.CreateCommand();
		    
		    id_ana= cxt.ReadNumber("id_ana");
		    
		    id_comnas= cxt.ReadNumber("id_comnas");
		    id_capres= cxt.ReadNumber("id_capres");
		    id_comres= cxt.ReadNumber("id_comres");
		    id_capdom= cxt.ReadNumber("id_capdom");
		    id_comdom= cxt.ReadNumber("id_comdom");
		    
		    _codicefiscale=cxt.Read("codicefiscale");
		    _cognome = cxt.Read("cognome");
		    _nome = cxt.Read("nome");
		    _sesso = cxt.Read("sesso");
		    _dt_nascita = cxt.Read("dt_nascita");
		    _indres = cxt.Read("indirizzores");
		    _inddom = cxt.Read("indirizzodom");
		    _email = cxt.Read("email");
		    _telefono = cxt.Read("telefono");
		    // For a record referenced by ts_ute, the submitted fiscal code must equal the stored
		    // one exactly. CompareTo returns non-zero for any difference, and the save stops
		    // there.
		    if(id_ana>0 && CoDb.Exists(conn,"SELECT id_ute from ts_ute where id_ana="+id_ana))
		    {
		      string cf = CoDb.GetAString(conn,"SELECT codicefiscale from ta_ana where id_ana="+id_ana);
		      if(cf.CompareTo(_codicefiscale)!=0)
		      {
		    	  cxt.errormsg="Non è consentito modificare il codice fiscale poiché l'anagrafe in questione è quella di un utente del Sistema!";
		    	  return false;
		      }
		    }
		    // With no id, an existing record with the same fiscal code is reused. It is linked to
		    // this domain if it is not linked yet, and then falls through to the UPDATE branch
		    // with the submitted data.
		    if(id_ana == 0) {
		    	id_ana = CoDb.GetANumber(conn,"SELECT id_ana from ta_ana where codicefiscale='"+_codicefiscale.Replace("'","''")+"'");
		    	if(id_ana > 0) {
		    		if(CoDb.Exists(conn,"SELECT id_ana from ta_anadom where id_dom="+cxt.dom+" and id_ana="+id_ana))
		    		{
		    			cxt.errormsg="Un anagrafe con lo stesso codice fiscale esiste gia' nel dominio!";
		    			return false;
		    		}
		    		_cmd.CommandText="INSERT INTO ta_anadom (id_ana, id_dom) VALUES ("+id_ana+", "+cxt.dom+")";
		    		_cmd.ExecuteNonQuery();
		    		cxt.Write("id_ana",id_ana);
		    	}
		    }
		    if(id_ana == 0)
		    {
			   // Sesso and dt_nascita take the first two placeholders. The id fields are literals,
			   // and absent cap/com ids become null. The remaining ? marks follow in the same
			   // order as the AddParam calls.
			   id_ana=CoDb.NewId(conn, "SELECT max(id_ana) FROM ta_ana");
			   _sql="INSERT INTO ta_ana (id_ana,sesso,dt_nascita,id_comnas,id_capres,id_comres,id_capdom,id_comdom";
			   values = "VALUES ("+ id_ana +",?, ? ,"+id_comnas ;
			   CoDb.AddParam(_cmd,"?",_sesso) ;
			   CoDb.AddParamDate(cxt,_cmd,"?",_dt_nascita) ;
			   values+= id_capres>0 ? ","+id_capres : ",null" ;
			   values+= id_comres>0 ? ","+id_comres : ",null" ;
			   values+= id_capdom>0 ? ","+id_capdom : ",null" ;
			   values+= id_comdom>0 ? ","+id_comdom : ",null" ;
			   _sql+= ",cognome" ;  values+= ",?" ;      CoDb.AddParam(_cmd,"?",_cognome) ;
			   _sql+= ",nome" ;     values+= ",?" ;      CoDb.AddParam(_cmd,"?",_nome) ;
			   // On insert, empty optional strings are left out of the column list entirely, so
			   // those columns get no value from this statement.
			   if(_codicefiscale.Length>0)
			   {
			     _sql+= ",codicefiscale" ;  values+= ",?" ;      CoDb.AddParam(_cmd,"?",_codicefiscale) ;
			   }
			   if(_indres.Length>0)
			   {
			     _sql+= ",indirizzores" ;  values+= ",?" ;       CoDb.AddParam(_cmd,"?",_indres) ;
			   }
			   if(_inddom.Length>0)
			   {
			     _sql+= ",indirizzodom" ;  values+= ",?" ;       CoDb.AddParam(_cmd,"?",_inddom) ;
			   }
			   if(_email.Length>0)
			   {
			     _sql+= ",email" ;     values+= ",?" ;      CoDb.AddParam(_cmd,"?",_email) ;
			   }
			   if(_telefono.Length>0)
			   {
			     _sql+= ",telefono" ; values+= ",?" ;      CoDb.AddParam(_cmd,"?",_telefono) ;
			   }
			   _sql+= ",dt_reg" ;   values+= ",?)" ;     CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Now) ;
			   _sql+= ") "+values;
			   cxt.Write("info","Inserimento effettuato !");
			   cxt.Write("id_ana",id_ana);
			   isNew = true ;
		     }
		    else
		     {
		    	// On update, an id_capres or id_capdom of 0 is written as null, while a 0
		    	// id_comres or id_comdom leaves the stored value unchanged. id_comnas is always
		    	// written, even when 0.
		    	_sql="UPDATE ta_ana SET sesso=?,dt_nascita=?,id_comnas="+id_comnas;
		    	CoDb.AddParam(_cmd,"?",_sesso) ;
		    	CoDb.AddParamDate(cxt,_cmd,"?",_dt_nascita) ;
		    	_sql+=",id_capres="+(id_capres>0 ? ""+id_capres : "null") ;
		    	if(id_comres>0)	_sql+=",id_comres="+id_comres ;
		    	_sql+=",id_capdom="+(id_capdom>0 ? ""+id_capdom : "null") ;
		    	if(id_comdom>0)	_sql+=",id_comdom="+id_comdom ;
		    	_sql+=",cognome=?" ;    CoDb.AddParam(_cmd,"?",_cognome) ;
		    	_sql+=",nome=?" ;       CoDb.AddParam(_cmd,"?",_nome) ;
			// An empty fiscal code leaves the stored one unchanged. Empty address, email or phone
			// values set those columns to null.
			if(_codicefiscale.Length>0)
			{
			   _sql+=",codicefiscale=?" ;   CoDb.AddParam(_cmd,"?",_codicefiscale) ;
			}
			if(_indres.Length>0)
			{
			   _sql+=",indirizzores=?" ;   CoDb.AddParam(_cmd,"?",_indres) ;
			}
			else _sql+=",indirizzores=null" ;
			if(_inddom.Length>0)
			{
			   _sql+=",indirizzodom=?" ;   CoDb.AddParam(_cmd,"?",_inddom) ;
			}
			else _sql+=",indirizzodom=null" ;
			if(_email.Length>0)
			{
			   _sql+=",email=?" ;   CoDb.AddParam(_cmd,"?",_email) ;
			}
			else _sql+=",email=null" ;
			if(_telefono.Length>0)
			{
			   _sql+=",telefono=?" ;   CoDb.AddParam(_cmd,"?",_telefono) ;
			}
			else _sql+=",telefono=null" ;
		    	// dt_reg is refreshed to now on every update, and its parameter comes last to
		    	// match the final placeholder.
		    	_sql+=",dt_reg=? WHERE id_ana="+id_ana ;
		    	CoDb.AddParamDate(cxt,_cmd,"?",DateTime.Now) ;
		    	cxt.Write("info","Aggiornamento effettuato !");
		    }
		    _cmd.CommandText=_sql;
		    _cmd.ExecuteNonQuery();
		    // A new record goes through exec_import, which reads id_ana back from the context,
		    // links it to the domain and then opens the edit form. An existing record goes
		    // straight to exec_edit.
		    if(isNew)	return exec_import(conn,cxt);
			else		return exec_edit(conn,cxt) ;
		}
		/*----------------------------------------*/
		public static bool exec_card ( IDbConnection conn , CoWebContext cxt )
		{
		  string dt_inizio,dt_fine, xml="";
                  int num,id_ana,level ;

		  // A positive request id wins. Otherwise the session's current id_ana is used, and 0 from
		  // both means no card can be built.
		  if((num=cxt.ReadNumber("id_ana"))>0) id_ana = num ;
		  else id_ana = cxt.session.id_ana ;

		  dt_inizio = cxt.Read("dt_inizio") ;
 		  dt_fine = cxt.Read("dt_fine") ;
		  level = cxt.ReadNumber("level") ;
		  if(id_ana==0)
		  {
		    cxt.ErrorDefault("Anagrafe di riferimento non identificabile!");
     		    return false;
		  }

		  // A missing level defaults to 3. Level 1 needs a session id_pro of 1 or less, and level
		  // 2 needs 3 or less. Other values pass these checks and are clamped to 3 in
		  // appAnaGetCard.
		  if(level==0) level=3 ;
		  if (level==1 && cxt.session.id_pro>1) 
		  {
		    cxt.ErrorDefault("La cartella di livello globale puo' essere richiesta solo dagli Amministratori.");
     		    return false;
		  }
		  if (level==2 && cxt.session.id_pro>3)
		  {
		    cxt.ErrorDefault("La cartella di dominio non puo' essere richiesta dai visitatori.");
     		    return false;
		  }
		  
		  xml = appAnaGetCard (conn,cxt,id_ana,level,dt_inizio,dt_fine) ;

		  string title = level==1 ? "Dossier Integrale" : level==2 ? "Cartella Globale del Dominio" : "Cartella Locale dell'Unità" ;
		  cxt.Write("page",title);
		  cxt.Write("xml_card",xml);
		  cxt.Write("id_ana",id_ana);
		  cxt.Write("template","ana\\card.aspx");
		  // The shown record becomes the session's current id_ana, so a later card request without
		  // an id reuses it.
		  cxt.session.id_ana=id_ana;
	          return true ;
		}
	}
}
