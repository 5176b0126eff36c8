using System;
using System.IO;
using System.Collections;
using System.Data;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using System.Text;

namespace IxroVio
{
	/// <summary>
	/// Management of DOCUMENT section
	/// </summary>
	public class CoAppDoc
	{
		/// <summary>
		/// All members are static, so instances hold no state.
		/// </summary>
		public CoAppDoc(){}
		/*	------------------------------------------------------------------------
			Executive for page : section DOC
			------------------------------------------------------------------------
		*/
		public static bool Exec( IDbConnection conn, CoWebContext cxt )
		{
			Hashtable ht = new Hashtable( 20, 0.5f );
			ht.Add("tpdoc", 0);	// richiama pagina gestione tipi documento
			ht.Add("tmplt", 1);	// richiama pagina gestione template
			ht.Add("edit_new",2);// richiama pagina gestione nuovo documento in base all'id_erz ed id_fas
			ht.Add("edit_upd",3);// richiama pagina gestione aggiornamento documento
			ht.Add("save", 4);	// salva dati
			ht.Add("del", 5);	// Funzione di cancellazione di un documento
			ht.Add("status", 6);// Funzione di protezione documento
			ht.Add("link", 7);	// Funzione di LINK documento a erogazione in Scheda cartella
			ht.Add("show", 8);	// Funzione di visualizzazione documento
			// A missing or unknown prm maps to -1 and falls through to the error below. The null
			// test is needed because the Hashtable returns null for an absent key, and unboxing
			// that null would throw.
			int	iKey = (cxt.prm==null || ht[cxt.prm]==null)? -1 : (Int32) ht[cxt.prm];
			switch ( iKey )
			{	// SWITCH KEY, return..()
				case 0: return exec_tpdoc(conn, cxt);
				case 1: return exec_tmplt(conn, cxt);
				case 2: return exec_edit(conn, cxt, false);
				case 3: return exec_edit(conn, cxt, true);
				case 4: return exec_save(conn, cxt);
				case 5: return exec_del(conn, cxt);
				case 6: return exec_status(conn, cxt);
				case 7: return exec_link(conn, cxt);
				case 8: return exec_show(conn, cxt);
			}	// END SWITCH( key )
			cxt.errormsg 
				= "L'operazione " + CoDb.Id2Ds(conn,"op",cxt.oid,cxt.dbType) + " [" + cxt.oid 
				+ "] non e' implementata nel modulo DOC di questo sistema !";
			return false;		// ***ERROR-RETURN
		}	// END: Exec

		/*	------------------------------------------------------------------------
			check the user ability on document operations
			------------------------------------------------------------------------
		*/
		public static bool check_op( IDbConnection conn, CoWebContext cxt, string op, int value )
		{
			switch( op )
			{	// *** CASES ***
			case "delete_doc_1":
				// Only id_pro values up to 2 pass. In both delete cases the value argument is
				// ignored.
				if( cxt.session.id_pro > 2 )
				{
					cxt.ErrorDefault("L'annullamento logico di un documento è permesso solo ad un SUPERUSER");
					return false;	// ***ERROR-RETURN
				}
				return true;
			case "delete_doc_2":
				if( cxt.session.id_pro > 2 )
				{
					cxt.ErrorDefault("La cancellazione fisica di un documento è permessa solo ad un SUPERUSER");
					return false;	// ***ERROR-RETURN
				}
				return true;
			case "update_tmplt":
				// check if the template exists
				int tpl = CoDb.GetANumber(conn,"SELECT id_tmplt FROM td_tmplt WHERE id_tmplt="+value);
				if( tpl == 0 )
				{
					cxt.ErrorDefault("Il template specificato non esiste");
					return false;	// ***ERROR-RETURN
				}
				// check if it's a domain dependant one, in this case let the owner domain modify it
				tpl = CoDb.GetANumber(conn,"SELECT id_dom FROM td_tmplt WHERE id_tmplt="+value);
				// A template owned by the caller's domain can be changed by that domain whatever
				// its id_pro. An id_dom of 0 counts as global.
				if( tpl > 0 && tpl == cxt.dom )	return true;
				// otherwise check for administrable rights
				if( cxt.session.id_pro > 1 )
				{
					cxt.ErrorDefault("Un template globale può essere modificato solo da un ADMINISTRATOR");
					return false;	// ***ERROR-RETURN
				}
				return true;
			case "update_tpdoc":
				// check if the tpdoc exists
				int td = CoDb.GetANumber(conn,"SELECT id_tpdoc FROM td_tpdoc WHERE id_tpdoc="+value);
				if( td == 0 )
				{
					cxt.ErrorDefault("Il tipo documento specificato non esiste");
					return false;	// ***ERROR-RETURN
				}
				// check if is still used, only administrable users should modify it
				td = CoDb.GetANumber(conn,"SELECT count(*) FROM td_doc WHERE id_tpdoc="+value);
				if( td > 0 && cxt.session.id_pro > 1 )
				{
					cxt.ErrorDefault("Un tipo documento utilizzato può essere modificato solo da un ADMINISTRATOR");
					return false;	// ***ERROR-RETURN
				}
				// check if it's a domain dependant one, in this case let the owner domain modify it
				td = CoDb.GetANumber(conn,"SELECT id_dom FROM td_tpdoc WHERE id_tpdoc="+value);
				if( td > 0 && td == cxt.dom )	return true;
				// otherwise check for administrable rights
				if( cxt.session.id_pro > 1 )
				{
					cxt.ErrorDefault("Un tipo documento globale può essere modificato solo da un ADMINISTRATOR");
					return false;	// ***ERROR-RETURN
				}
				return true;
			case "edit_doc_from_unt":
				// Here value is the unit of the target fascicolo or erogazione, and it must equal
				// the session's unit.
				if( value != cxt.session.id_unt )
				{
					cxt.ErrorDefault("Non è permesso agire sui dati di un'unità operativa diversa da quella corrente!");
					return false;	// ***ERROR-RETURN
				}
				return true;
			}	// *** END SWITCH ***

			// Any op name not listed above is always refused.
			cxt.errormsg = "Errore SW: controllo di abilitazione per l'operazione "+op+" non contemplato!";
			return false;			// ***ERROR-RETURN
		}	// *** END check_op ***
		/*	------------------------------------------------------------------------
			delete ALL files in document of given id, returning the number of files deleted
			------------------------------------------------------------------------
		*/
		public static int delete_all_files( IDbConnection conn, CoWebContext cxt, int id_doc )
		{
			int	cnt = 0;
			DirectoryInfo di = new DirectoryInfo( cxt.resPhysicalPath );
			// exec_save names stored attachments a_{id_doc}_{n}_{name}. The underscore after the
			// id keeps the pattern for id 12 ("a_12_*") from matching files of id 123.
			FileInfo[] files = di.GetFiles("a_"+id_doc+"_*");
			foreach( FileInfo file in files )
			{
				// it's possible a file be locked from ODBC layer ...
				try
				{
					file.Delete();
					// Only files actually deleted are counted. A failure is logged and the loop
					// goes on, so the result can be lower than the number of files found.
					cnt++;
				}
				catch( Exception ex )
				{	CoDb.WriteLog( conn, cxt, "Errore ["+ex.Message+"] durante la cancellazione del file: "+file.Name, CoDb.MSG_TYPE.EXCEPTION );		}
			}
			return cnt;		// ***RETURN-COUNTER***
		}	// *** END: delete_all_files

		/*	------------------------------------------------------------------------
			create a new XML document with ALL the values in the old one
			otherwise return false plus a logging string ...
			------------------------------------------------------------------------
		*/
		private static bool xml_doc_make_old_value( CoWebContext cxt, string doc, ref string tpdoc, ref string log )
		{
			// On failure, log holds the reason. On success, it lists each
			// section.element=code/value pair visited.
			log = String.Empty;
			XmlDocument xDocDoc	= new XmlDocument();
			try // handling xml exceptions
			{	xDocDoc.LoadXml( doc ); 	}
			catch(Exception ex)
			{
				log = "ERRORE: "+ex.ToString();
				return false;
			}
			XmlDocument xDocTpd	= new XmlDocument();
			try // handling xml exceptions
			{	xDocTpd.LoadXml( tpdoc ); 	}
			catch(Exception ex)
			{
				log = "ERRORE: "+ex.ToString();
				return false;
			}
			XPathNavigator navTpd = xDocTpd.CreateNavigator();
			XPathNavigator navDoc = xDocDoc.CreateNavigator();
			// The first move enters the root element, and the second enters its first child, taken
			// as the first section. A root with no children means a single external attachment.
			if( !navTpd.MoveToFirstChild() )
			{
				log = "XML vuoto!";
				return false;
			}
			if( !navTpd.MoveToFirstChild() )
			{
				log = "Questo Documento è costituito da un singolo allegato esterno, non modificabile!";
				return false;
			}
			string id_sct, id_elm, id_val, id_oval, id_cod;
			do
			{	// loop for sections
				id_sct = navTpd.GetAttribute( "name", navTpd.NamespaceURI );
				if( !navTpd.MoveToFirstChild() )
				{
					log = "Sezione "+id_sct+" vuota!";
					return false;
				}
				do
				{	// loop for elements
					id_cod = id_val = id_oval = id_elm = String.Empty;
					id_elm = navTpd.GetAttribute( "name", navTpd.NamespaceURI );
					XPathNodeIterator iterator = navDoc.Select("/doc/"+id_sct+"/"+id_elm);
					if( ! iterator.MoveNext() )
					{	// some element into the tpdoc is not also into the document, thus skip node
						// In a do-while, continue jumps to the MoveToNext condition, so a skipped
						// element still advances to its next sibling rather than repeating.
						continue;
					}

					string element_type = navTpd.GetAttribute("type",navTpd.NamespaceURI);
					switch( element_type )
					{
					case "param": case "string": case "number": case "date":
					case "texts": case "textm": case "textl":
						id_val = iterator.Current.Value;
						break;
					case "select": case "lookup":
						id_val = iterator.Current.Value;
						if( iterator.Current.MoveToAttribute("cd",navDoc.NamespaceURI) )
							id_cod = iterator.Current.Value;
						break;
					case "check":
						break;
					case "file":
						do
						{	// loop for elements
							// For every matching document node that has a file attribute, a clone
							// of the type element is inserted before the original, holding the
							// stored name in "old" and the resource path in "path". Two stored
							// files give two clones plus the untouched original. The clones go
							// before navTpd, so the following MoveToNext never visits them.
							XmlNode nav = ((IHasXmlNode)navTpd).GetNode();
							XmlNode node = nav.Clone();
							if( iterator.Current.MoveToAttribute("file",navDoc.NamespaceURI) )
							{	// save file name into 'old' value
								XmlNode file = xDocTpd.CreateNode( XmlNodeType.Attribute, "old", xDocTpd.NamespaceURI );
								file.Value = iterator.Current.Value;
								node.Attributes.SetNamedItem( file );
								// save file path into 'path' value
								XmlNode path = xDocTpd.CreateNode( XmlNodeType.Attribute, "path", xDocTpd.NamespaceURI );
								path.Value = cxt.resLogicalPath;
								node.Attributes.SetNamedItem( path );
								// append it to the node origin ..
								nav.ParentNode.InsertBefore( node, nav );
							}
						} while( iterator.MoveNext() );
						break;
					}
					log += "["+id_sct+"."+id_elm+"="+id_cod+"/"+id_val+"] ";
					XmlNode navNode = ((IHasXmlNode)navTpd).GetNode();
					if( id_cod.Length > 0 )
					{
						XmlNode old_cod = xDocTpd.CreateNode( XmlNodeType.Attribute, "old_cod", xDocTpd.NamespaceURI );
						old_cod.Value = id_cod;
						navNode.Attributes.SetNamedItem( old_cod );
					}
					// old_val and old_cod are set only when non-empty, so check and file elements
					// never get old_val.
					if( id_val.Length > 0 )
					{
						XmlNode old_val = xDocTpd.CreateNode( XmlNodeType.Attribute, "old_val", xDocTpd.NamespaceURI );
						old_val.Value = id_val;
						navNode.Attributes.SetNamedItem( old_val );
					}
				} while( navTpd.MoveToNext() );
				// Going back up to the section lets MoveToNext step to the next section.
				navTpd.MoveToParent();
			} while( navTpd.MoveToNext() );
			// tpdoc is replaced only on success. Every early return leaves it as passed in.
			tpdoc = xDocTpd.OuterXml;
			return true;
		}	// END: xml_doc_make_old_value

		/*	------------------------------------------------------------------------
			Executive gestione TPDOC - tipi di documento
			Subroutine for exec: Main Proc. di Exec()
			------------------------------------------------------------------------
		*/
		private static bool exec_tpdoc( IDbConnection conn, CoWebContext cxt )
		{
			IDbCommand cmd;
			IDataReader reader;
			String s, sqlstr="";
			int id_tpdoc = cxt.ReadNumber("id_tpdoc");
			string ds_tpdoc = cxt.Read("ds_tpdoc");
			int id_tmplt = cxt.ReadNumber("id_tmplt");
			string xml = cxt.Read("xml");
			// Branches: id 0 with all fields inserts; id above 0 with all fields updates; id above
			// 0 with empty description and XML reads; anything else shows a form for a new type.
			if( id_tpdoc==0 && ds_tpdoc.Length>0 && id_tmplt>0 && xml.Length>0 )
			{	// *** Save a new TD_TPDOC input form ***
				id_tpdoc = CoDb.NewId(conn,"SELECT MAX(id_tpdoc) FROM td_tpdoc");
				sqlstr  = "INSERT INTO td_tpdoc (id_tpdoc, ds_tpdoc, id_dom, xml_tpdoc, id_tmplt)";
				// The new type is owned by the current domain. The update branch never changes the
				// owner.
				sqlstr += " VALUES ("+id_tpdoc+",?, "+cxt.dom+",?,"+id_tmplt+")";
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				CoDb.AddParam(cmd, "?", ds_tpdoc);
				CoDb.AddParam(cmd, "?", xml);
				cmd.ExecuteNonQuery();
				CoDb.WriteLog( conn, cxt, "Creazione TPDOC #"+id_tpdoc, 10 );
				// return to the same document, in UPDATE state
				cxt.Write( "page","Documento "+ds_tpdoc );
				cxt.Write( "id_tpdoc",id_tpdoc );
			}	// end save a new TD_TPDOC
			else if( id_tpdoc>0 && ds_tpdoc.Length>0 && id_tmplt>0 && xml.Length>0 )
			{	// *** Save an existing TD_TPDOC input form ***
				// Check ability for user and document operation ..
				if( !check_op( conn, cxt, "update_tpdoc", id_tpdoc ) )		return false;	// ***ERROR-RETURN
				sqlstr  = "UPDATE td_tpdoc SET ds_tpdoc=?, xml_tpdoc=?, id_tmplt="+id_tmplt;
				sqlstr += " WHERE id_tpdoc="+id_tpdoc;
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				CoDb.AddParam(cmd, "?", ds_tpdoc);
				CoDb.AddParam(cmd, "?", xml );
				cmd.ExecuteNonQuery();
				CoDb.WriteLog( conn, cxt, "Aggiornamento TPDOC #"+id_tpdoc, 10 );
				// return to the same document at the end
				cxt.Write( "page","Documento "+ds_tpdoc );
				cxt.Write( "id_tpdoc",id_tpdoc );
			}	// end save an existing TD_TPDOC
			else if( id_tpdoc>0 && ds_tpdoc==String.Empty && xml.Length==0 )
			{	// *** Read on existing TPDOC for input form ***
				sqlstr  = "SELECT ds_tpdoc, xml_tpdoc, id_tmplt FROM td_tpdoc";
				sqlstr += " WHERE id_tpdoc=" + id_tpdoc;
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				reader = cmd.ExecuteReader();
				if( reader.Read() )
				{	// NULLABLE FIELDS
					s = (reader.IsDBNull(0)? "" : reader.GetString(0));
					cxt.Write("page","Documento "+s);
					cxt.Write("ds_tpdoc",s);
					s = (reader.IsDBNull(1)? "" : reader.GetString(1));
					cxt.Write("xml",s);
					id_tmplt = (reader.IsDBNull(2)? 0 : reader.GetInt32(2));
					cxt.Write("id_tmplt",id_tmplt);
					reader.Close();
				}
				else
				{	// NOT EXISTENT
					reader.Close();
					cxt.ErrorDefault("Il Tipo di Documento specificato non esiste");
					return false;	// ***ERROR-RETURN
				}
				// How many documents use this TPDOC ?
				int tstCnt = CoDb.GetANumber(conn,"SELECT count(*) FROM td_doc WHERE id_tpdoc="+id_tpdoc);
				if( tstCnt > 0 )
					cxt.Write( "appmessage","ATTENZIONE: Questa definizione è usata da "+tstCnt
							  +" documenti nel sistema!" );
			}	// end read an existing TPDOC
			else
			{ // Write into the 'tpl_panel' the FORM used to accept TPDOC
				// append a LINE for the new data
				cxt.Write( "page","Definizione di un nuovo tipo di Documento" );
				cxt.Delete( "id_tpdoc" );
				cxt.Write( "ds_tpdoc","senza nome" );
				string sxml;
				sxml  = @"<?xml version='1.0' encoding='UTF-8'?>";
				sxml += @"<tpdoc>";
				sxml += @"<section name='riferimento'>";
				sxml += @"<element name='paziente' title='Paziente' type='param' subtype='des_ana' text='nominativo del paziente' />";
				sxml += @"<element name='data' title='Data' text='data attuale' type='param' subtype='dt_now' />";
				sxml += @"<element name='unt' title='Unità Operativa' type='param' subtype='ds_unt' />";
				sxml += @"<element name='autore' title='Autore' type='param' subtype='ds_ute' />";
				sxml += @"</section>";
				sxml += @"<section name='contenuto'>";
				sxml += @"<element name='tipo' type='select' context=',uno,due,tre,quattro,cinque' />";
				sxml += @"<element name='oggetto' type='string' context='OGGETTO DI DEFAULT' repeat='1' />";
				sxml += @"<element name='testo' type='textm' context='TESTO DI DEFAULT' />";
				sxml += @"</section>";
				sxml += @"<section name='allegato'>";
				sxml += @"<element name='immagine' type='file' repeat='1' />";
				sxml += @"</section>";
				sxml += @"</tpdoc>";
				cxt.Write( "xml",sxml );
			}	// ENDIF
			// build the template list
			sqlstr = "SELECT id_tmplt, ds_tmplt FROM td_tmplt";
			// Templates with a null or 0 domain are global and offered to every domain, together
			// with the current domain's own.
			sqlstr += " WHERE id_dom IS NULL OR id_dom=0 OR id_dom="+cxt.dom;
			s = CoDb.MakeOptionList( conn, sqlstr, id_tmplt, true );
			cxt.Write("template_option_list",s);
			sqlstr = "SELECT d.id_tpdoc, d.ds_tpdoc, t.ds_tmplt, d.id_dom";
			sqlstr += " FROM td_tpdoc d, td_tmplt t";
			sqlstr += " WHERE d.id_tmplt=t.id_tmplt";
			sqlstr += " and (d.id_dom=0 or d.id_dom="+cxt.dom+") ORDER BY 2";
			cmd = conn.CreateCommand();
			cmd.CommandText = sqlstr;
			reader = cmd.ExecuteReader();
			s = String.Empty;
			// At most 100 rows are listed, and rows alternate between the classes p and d.
			for( int c=0; c<100 && reader.Read(); c++ )
			{	// NULLABLE FIELDS: 1-2 CHAR, 3 number
				id_tpdoc   = reader.GetInt32(0);
				string ds_tpdoc_loc = (reader.IsDBNull(1)? "" : reader.GetString(1));
				string ds_tmplt = (reader.IsDBNull(2)? "" : reader.GetString(2));
				int ownDom = (reader.IsDBNull(3)? 0 : reader.GetInt32(3));
				s += "<tr class='"+ ((c%2==0)? "p" : "d") +"'>";
				s += "<td><a href='#' title='scegli' onClick=\"lfClick('"+id_tpdoc+"')\">"
					 +HttpUtility.HtmlEncode(ds_tpdoc_loc)+"</a></td><td>"+HttpUtility.HtmlEncode(ds_tmplt)+"</td><td>"+ownDom+"</td></tr>\n";
			}
			reader.Close();
			cxt.Write("tpdoc_list",s);
			sqlstr = "SELECT cd_tab, ds_tab FROM td_tab";
			sqlstr += " WHERE id_dom IS NULL OR id_dom=0 OR id_dom="+cxt.dom;
			s = CoDb.MakeOptionList( conn, sqlstr, "", false );
			cxt.Write("tabs_option_list",s);
			// Each value is read back and HTML-encoded exactly once here, after whichever branch
			// wrote it.
			cxt.Write("page",HttpUtility.HtmlEncode(cxt.Read("page")));
			cxt.Write("ds_tpdoc",HttpUtility.HtmlEncode(cxt.Read("ds_tpdoc")));
			cxt.Write("xml",HttpUtility.HtmlEncode(cxt.Read("xml")));
			// tmpl_panel from doc\doctpd.aspx
			cxt.Write( "template","doc\\doctpd.aspx" );
			return true;
		}	// END: exec_tpdoc

		/*	------------------------------------------------------------------------
			Executive gestione TMPLT - template di trasformazione dei documenti
			Subroutine for exec: Main Proc. di Exec()
			------------------------------------------------------------------------
		*/
		private static bool exec_tmplt( IDbConnection conn, CoWebContext cxt )
		{
			IDbCommand cmd;
			IDataReader reader;
			String s, sqlstr="";
			int id_tmplt = cxt.ReadNumber("id_tmplt");
			string ds_tmplt = cxt.Read("ds_tmplt");
			string xml = cxt.Read("xml");
			if( id_tmplt==0 && ds_tmplt.Length>0 && xml.Length>0 )
			{	// *** Save a new TD_TMPLT input form ***
				id_tmplt = CoDb.NewId(conn,"SELECT MAX(id_tmplt) FROM td_tmplt");
				sqlstr  = "INSERT INTO td_tmplt (id_tmplt, ds_tmplt, id_dom, xml_tmplt)";
				sqlstr += " VALUES ("+id_tmplt+",?,"+cxt.dom+",?)";
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				CoDb.AddParam(cmd, "?", ds_tmplt);
				CoDb.AddParam(cmd, "?", xml);
				cmd.ExecuteNonQuery();
				CoDb.WriteLog( conn, cxt, "Creazione TMPLT #"+id_tmplt, 10 );
				// return to the same document, in UPDATE state
				cxt.Write( "page","Modulo di visualizzazione: "+ds_tmplt );
				cxt.Write( "id_tmplt",id_tmplt );
			}	// end save a new TD_TMPLT
			else if( id_tmplt>0 && ds_tmplt.Length>0 && xml.Length>0 )
			{	// *** Save an existing TD_TMPLT input form ***
				// Check ability for user and document operation ..
				if( !check_op( conn, cxt, "update_tmplt", id_tmplt ) )		return false;	// ***ERROR-RETURN
				sqlstr  = "UPDATE td_tmplt SET ds_tmplt=?, xml_tmplt=? WHERE id_tmplt="+id_tmplt;
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				CoDb.AddParam(cmd, "?", ds_tmplt);
				CoDb.AddParam(cmd, "?", xml );
				cmd.ExecuteNonQuery();
				CoDb.WriteLog( conn, cxt, "Aggiornamento TMPLT #"+id_tmplt, 10 );
				// return to the same document at the end
				cxt.Write( "page","Modulo di visualizzazione: "+ds_tmplt );
			}	// end save an existing TD_TMPLT
			else if( id_tmplt>0 && ds_tmplt.Length==0 && xml.Length==0 )
			{	// *** Read on existing TD_TMPLT for input form ***
				sqlstr  = "SELECT ds_tmplt, xml_tmplt FROM td_tmplt WHERE id_tmplt="+id_tmplt;
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				reader = cmd.ExecuteReader();
				if( reader.Read() )
				{	// NULLABLE FIELDS
					s = (reader.IsDBNull(0)? "" : reader.GetString(0));
					cxt.Write("page","Documento "+s);
					cxt.Write("ds_tmplt",s);
					s = (reader.IsDBNull(1)? "" : reader.GetString(1));
					cxt.Write("xml",s);
					reader.Close();
				}
				else
				{	// NOT EXISTENT
					reader.Close();
					cxt.ErrorDefault("Il Modulo di Visualizzazione specificato non esiste");
					return false;	// ***ERROR-RETURN
				}
				// How many documents use this TMPLT ?
				int tstCnt = CoDb.GetANumber(conn,"SELECT count(*) FROM td_tpdoc WHERE id_tmplt="+id_tmplt);
				if( tstCnt > 0 )
					cxt.Write( "appmessage","ATTENZIONE: Questo template è usato da "+tstCnt
							  +" tipi di documentazione nel sistema!" );
			}	// end read an existing TD_TMPLT
			else
			{ // Write into the 'tpl_panel' the FORM used to accept TMPLT
				// append a LINE for the new data
				cxt.Write( "page","Definizione di un nuovo modulo di visualizzazione" );
				cxt.Delete( "id_tmplt" );
				cxt.Write( "ds_tmplt","nuovo modulo" );
				string sxml;
				sxml  = @"<?xml version='1.0'?>";
				sxml += @"<!-- Stylesheet di esempio per i nuovi template di trasformazione dei documenti ... -->";
				sxml += @"<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'>";
				sxml += @"<xsl:output method='html' version='1.0' encoding='UTF-8' indent='yes'/>";
				sxml += @"<xsl:template match='/'>";
				sxml += @"<div style='font-family: Courier; font-size: 1em; margin-bottom: 2em'>";
				sxml += @"<img src='res/logo.gif'/>";
				sxml += @"<p>Azienda Ospedaliera</p>";
				sxml += @"<p>Servizio di <b><xsl:value-of select='/doc/riferimento/unita_operativa'/></b></p>";
				sxml += @"<hr/>";
				sxml += @"<div align='center'><xsl:value-of select='/doc/riferimento/paziente'/></div>";
				sxml += @"<div align='center'><xsl:value-of select='/doc/contenuto/oggetto'/></div>";
				sxml += @"<span><xsl:value-of select='/doc/riferimento/data'/></span>";
				sxml += @"<div align='right'>Il medico<br/>(timbro e firma)<br/><xsl:value-of select='/doc/riferimento/dottore'/></div>";
				sxml += @"</div>";
				sxml += @"</xsl:template>";
				sxml += @"</xsl:stylesheet>";
				cxt.Write( "xml",sxml );
			}	// ENDIF
			// build the template list
			sqlstr = "SELECT id_tmplt, ds_tmplt, id_dom FROM td_tmplt";
			sqlstr += " WHERE ( id_dom IS NULL or id_dom=0 or id_dom="+cxt.dom+") ORDER BY 2";
			cmd = conn.CreateCommand();
			cmd.CommandText = sqlstr;
			reader = cmd.ExecuteReader();
			s = String.Empty;
			for( int c=0; c<100 && reader.Read(); c++ )
			{	// NULLABLE FIELDS: 1-2 CHAR
				id_tmplt   = reader.GetInt32(0);
				string ds_tmplt_loc = (reader.IsDBNull(1)? "" : reader.GetString(1));
				int id_dom = (reader.IsDBNull(2)? 0 : reader.GetInt32(2));
				s += "<tr class='"+ ((c%2==0)? "p" : "d") +"'>";
				s += "<td><a href='#' title='scegli' onClick=\"lfClick('"+id_tmplt+"')\">"
					 +HttpUtility.HtmlEncode(ds_tmplt_loc)+"</a></td><td>"+id_dom+"</td></tr>\n";
			}
			reader.Close();
			cxt.Write("tmplt_list",s);
			cxt.Write("page",HttpUtility.HtmlEncode(cxt.Read("page")));
			cxt.Write("ds_tmplt",HttpUtility.HtmlEncode(cxt.Read("ds_tmplt")));
			cxt.Write("xml",HttpUtility.HtmlEncode(cxt.Read("xml")));
			// tmpl_panel from doc\doctmplt.aspx
			cxt.Write( "template","doc\\doctmplt.aspx" );
			return true;
		}	// END: exec_tmplt

		/*	------------------------------------------------------------------------
			Executive gestione DOCUMENTI
			Subroutine for Exec( ..., ..., update )
			when true  : in order to UPDATE    a doc belonging to ANY doc_type : reads on td_doc
			when false : in order to INSERT NEW a doc belonging to SOME doc_type: uses selected id_tpdoc
			------------------------------------------------------------------
			New document typology could be handled writing some code here
			------------------------------------------------------------------
		*/
		private static bool exec_edit( IDbConnection conn, CoWebContext cxt, bool update )
		{
			int id_unt = 0, id_ana = 0;
			IDbCommand cmd; IDataReader reader;
			string sqlstr	= String.Empty, str = String.Empty;
			string ds_tpdoc	= String.Empty, ds_doc = String.Empty;
			string xml_doc	= String.Empty, xml_tpdoc = String.Empty;
			DateTime dt_doc = DateTime.Now;
			// check required fields
			int id_erz = cxt.ReadNumber("id_erz");
			int id_fas = cxt.ReadNumber("id_fas");
			int id_doc = cxt.ReadNumber("id_doc");
			int id_tpdoc = cxt.ReadNumber("id_tpdoc");
			if( update && id_doc == 0 )
			{
				cxt.ErrorDefault("Codice documento da modificare non specificato!");
				return false;	// ***ERROR-RETURN
			}
			if( !update && id_tpdoc == 0 )
			{
				cxt.ErrorDefault("Codice tipo documento da utilizzare per il nuovo documento non specificato!");
				return false;	// ***ERROR-RETURN
			}
			if( id_fas == 0 && id_erz == 0 )
			{
				cxt.ErrorDefault("Manca l'indicazione del target (fascicolo o erogazione) per il documento!");
				return false;	// ***ERROR-RETURN
			}
			// If editing from an ERZ then load its "target" variables, pointing to an ana
			if( id_erz > 0 )
			{	// READ THE T_ERZ
				// Loads stato is null or S, not loads stato = 'A' (ANNULLATO !)
				sqlstr  = "SELECT id_ana, id_unt, id_ris, id_att, id_ctr, dt_inizio, dt_fine";
				// An erogazione whose fl_stato is anything other than null or 'S' is not found,
				// and the error below is given.
				sqlstr += " FROM tp_erz WHERE id_erz="+ id_erz + " and (fl_stato is null or fl_stato='S')";
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				reader = cmd.ExecuteReader();
				if( !reader.Read() )
				{
					reader.Close();
					cxt.ErrorDefault("Erogazione specificata inesistente o annullata!");
					return false;	// ***ERROR-RETURN
				}
				else
				{	// NULLABLE FIELDS 1-4
					id_ana = (reader.IsDBNull(0)? 0 : reader.GetInt32(0));
					id_unt = (reader.IsDBNull(1)? 0 : reader.GetInt32(1));
					// The reader is still open at this point, so it is closed before the error
					// return.
					if( !check_op( conn, cxt, "edit_doc_from_unt", id_unt ) )
					{
						reader.Close();
						return false;	// ***ERROR-RETURN
					}
					int id_ris = (reader.IsDBNull(2)? 0 : reader.GetInt32(2));
					int id_att = (reader.IsDBNull(3)? 0 : reader.GetInt32(3));
					int id_ctr = (reader.IsDBNull(4)? 0 : reader.GetInt32(4));
					if( reader.IsDBNull(5) )	cxt.Write("dt_att","");
					else
					{
						DateTime dt = reader.GetDateTime(5);
						cxt.Write("dt_att",dt.ToString("dd/MM/yyyy"));
						cxt.Write("dt_erzi",dt.ToString("dd/MM/yyyy-HH:mm"));
					}
					if( reader.IsDBNull(6) )	cxt.Write("dt_erzf","");
					else
					{
						DateTime dt = reader.GetDateTime(6);
						cxt.Write("dt_erzf",dt.ToString("dd/MM/yyyy-HH:mm"));
					}
					reader.Close();
					cxt.Write("ds_att",CoDb.Id2Ds(conn,"att",id_att,cxt.dbType));
					cxt.Write("ds_ris",CoDb.Id2Ds(conn,"ris",id_ris,cxt.dbType));
					cxt.Write("ds_ctr",CoDb.Id2Ds(conn,"ctr",id_ctr,cxt.dbType));
				}	// readed a T_ERZ
			}	// *** If ERZ ***
			// If IT's a FAS, read the fas related ANA
			if( id_fas > 0 )
			{	// *** SECOND TYPE POINTER ***
				// When both id_fas and id_erz are given, the fascicolo overrides the unit and
				// patient read from the erogazione.
				id_unt = CoDb.GetANumber(conn,"SELECT id_unt FROM td_fas WHERE id_fas="+id_fas);
				if( id_unt == 0 )
				{
					cxt.ErrorDefault("Il fascicolo specificato e' inesistente!");
					return false;	// ***ERROR-RETURN
				}
				if( !check_op( conn, cxt, "edit_doc_from_unt", id_unt ) )
					return false;	// ***ERROR-RETURN
				id_ana = CoDb.GetANumber(conn,"SELECT id_ana FROM td_fas WHERE id_fas="+id_fas);
			}
			if( id_ana == 0 )
			{
				cxt.ErrorDefault("Impossibile individuare l'anagrafe di riferimento per il documento!");
				return false;	// ***ERROR-RETURN
			}
			if( id_doc > 0 )
			{	// READ THE TD_DOC
				sqlstr  = "SELECT ds_doc, dt_doc, id_tpdoc, xml_doc FROM td_doc WHERE id_doc="+id_doc;
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				reader = cmd.ExecuteReader();
				if( !reader.Read() )
				{
					reader.Close();
					cxt.ErrorDefault("Il Codice del Documento specificato non e' valido");
					return false;	// ***ERROR-RETURN
				}
				else
				{	// NULLABLE FIELDS 1-2 ok
					ds_doc = (reader.IsDBNull(0)? "" : reader.GetString(0));
					dt_doc = (reader.IsDBNull(1)? DateTime.Now : reader.GetDateTime(1));
					// For an existing document, the stored type replaces the one in the request
					// and is written back for the page.
					id_tpdoc = (reader.IsDBNull(2)? 0 : reader.GetInt32(2));
					xml_doc = (reader.IsDBNull(3)? "" : reader.GetString(3));
					reader.Close();
					cxt.Write("id_tpdoc",id_tpdoc);
				}
			}	// *** if id_doc ***
			// select type def (it will verify it exists here)
			sqlstr  = "SELECT ds_tpdoc, xml_tpdoc FROM td_tpdoc WHERE id_tpdoc="+id_tpdoc;
			cmd = conn.CreateCommand();
			cmd.CommandText = sqlstr;
			reader = cmd.ExecuteReader();
			if( !reader.Read() )
			{
				reader.Close();
				cxt.ErrorDefault("Il Tipo di Documento selezionato e' inesistente");
				return false;	// ***ERROR-RETURN
			}
			else
			{
				ds_tpdoc = (reader.IsDBNull(0)? "" : reader.GetString(0));
				xml_tpdoc= (reader.IsDBNull(1)? "" : reader.GetString(1));
				reader.Close();
				if( update )
				{	// if doc update then load the old values into xml_tpdoc
					// Only on update are the stored values copied into xml_tpdoc as old_val,
					// old_cod, old and path attributes. On failure, str holds the parse or
					// structure message.
					if (!xml_doc_make_old_value( cxt, xml_doc, ref xml_tpdoc, ref str ) )
					{
						cxt.ErrorDefault("Errore recuperando il contenuto del documento da modificare!\n"+str);
						return false;	// ***ERROR-RETURN
					}
				}
			}	// *** select type def ***
			// write new values into the panel template
			cxt.Write("ds_tpdoc",HttpUtility.HtmlEncode(ds_tpdoc));
			cxt.Write("ds_doc",HttpUtility.HtmlEncode((ds_doc.Length>0)? ds_doc : ds_tpdoc));
			cxt.Write("dt_doc",dt_doc.ToString("dd/MM/yyyy"));
			cxt.Write("tm_doc",dt_doc.ToString("HH:mm"));
			cxt.Write("xml_tpdoc",xml_tpdoc);
			cxt.Write("ds_unt",CoDb.Id2Ds(conn,"unt",id_unt,cxt.dbType));
			cxt.Write("des_ana",HttpUtility.HtmlEncode(CoDb.Id2Ds(conn,"ana",id_ana,cxt.dbType)));
			// read the associated ANA + DOM/RES residence + general anag.
			str = CoAppAna.appAnaGet( conn, cxt, id_ana );
			cxt.Write("xml_ana",str);
			sqlstr  = "SELECT dt_nascita,sesso,email,telefono";
			sqlstr += ",indirizzodom,id_capdom,id_comdom,indirizzores,id_capres,id_comres";
			sqlstr += " FROM ta_ana WHERE id_ana="+id_ana;
			cmd = conn.CreateCommand();
			cmd.CommandText = sqlstr;
			reader = cmd.ExecuteReader();
			if( !reader.Read() )
			{
				reader.Close();
				cxt.ErrorDefault("Anagrafe non trovata!");
				return false;	// ***ERROR-RETURN
			}
			else
			{	// NULLABLE FIELDS 1, 2, 3
				DateTime dt_nascita = reader.GetDateTime(0);
				cxt.Write("sex_ana",(reader.IsDBNull(1)? "" : reader.GetString(1)));
				cxt.Write("dtn_ana",dt_nascita.ToString("dd/MM/yyyy"));
				// Age in whole years. Example: born 15/06/1980, today 10/03/2024, gives 2024-1980
				// = 44, minus 1 because the 2024 birthday has not yet come, so 43.
				cxt.Write("eta_ana",DateTime.Now.Year-dt_nascita.Year-(DateTime.Today<dt_nascita.Date.AddYears(DateTime.Now.Year-dt_nascita.Year)?1:0));
				cxt.Write("ema_ana",(reader.IsDBNull(2)? "" : HttpUtility.HtmlEncode(reader.GetString(2))));
				cxt.Write("tel_ana",(reader.IsDBNull(3)? "" : HttpUtility.HtmlEncode(reader.GetString(3))));
				// loads address and city
				string ind = String.Empty;
				int cap = 0, com = 0;
				// The domicile address is used when present. The residence address is used only
				// when the domicile address is null.
				if( !reader.IsDBNull(4) )
				{
					ind = reader.GetString(4);	// dom
					cap = (reader.IsDBNull(5)? 0 : reader.GetInt32(5));
					com = (reader.IsDBNull(6)? 0 : reader.GetInt32(6));
				}
				else if( !reader.IsDBNull(7) )
				{
					ind = reader.GetString(7);	// res
					cap = (reader.IsDBNull(8)? 0 : reader.GetInt32(8));
					com = (reader.IsDBNull(9)? 0 : reader.GetInt32(9));
				}
				reader.Close();
				// xml_doc is reused here as the address buffer, since the document XML is no
				// longer needed. A zero cap adds nothing, and the province is appended in brackets
				// only when found.
				xml_doc = ind + " " + ((cap == 0) ? "" : CoDb.Id2Ds(conn,"cap",cap,cxt.dbType)+" ");
				if( com > 0 )
				{
					xml_doc += CoDb.Id2Ds(conn,"com",com,cxt.dbType);
					// append the province on which com belongs
					string prv = CoDb.GetAString(conn, "SELECT ds_provincia FROM tt_comune c, tt_provincia p"
													 + " WHERE c.id_comune="+com+" and c.id_provincia=p.id_provincia");
					if( prv.Length > 0 )
						xml_doc += " ["+prv+"]";
				}
				cxt.Write("ind_ana",HttpUtility.HtmlEncode(xml_doc));
			}	// readed ANA data
			cxt.session.id_ana = id_ana;
			cxt.tmplMain = "doc\\docedit.aspx";
			return true;
		}	// END: exec_edit

		/*	------------------------------------------------------------------------
			Executive for exec: Save of NEW/UPDATE DOCUMENT XML = do an 'insert'
			Subroutine for exec: Main Proc. di Exec()
			------------------------------------------------------------------------
		*/
		private static bool exec_save( IDbConnection conn, CoWebContext cxt )
		{	// READ DOC values REQUIRED
			// check required fields
			string sqlstr;
			IDbCommand cmd;
			int id_doc = cxt.ReadNumber("id_doc");
			int id_erz = cxt.ReadNumber("id_erz");
			int id_fas = cxt.ReadNumber("id_fas");
			int id_tpdoc = cxt.ReadNumber("id_tpdoc");
			string xml = cxt.Read("xml");
			string ds_doc = cxt.Read("ds_doc");
			// Date and time arrive in two fields, in the form exec_edit writes them (dd/MM/yyyy
			// and HH:mm). DateTime.Parse reads the joined string with the current culture.
			DateTime dt_doc = DateTime.Parse(cxt.Read("dt_doc")+" "+cxt.Read("tm_doc"));
			if( xml.Length == 0 )
			{
				cxt.ErrorDefault("Documento Xml vuoto!");
				return false;	// ***ERROR-RETURN
			}
			// Generate next ID DOC
			bool update = (id_doc>0);
			// A new id is taken before the attachment loop, because the stored file names include
			// it.
			if( !update )
			{
				id_doc = CoDb.NewId(conn,"SELECT max(id_doc) FROM td_doc");
				cxt.Write( "id_doc",id_doc );
			}
			else
			{	// an update, as del and status, only in the document's unit and not on a protected one
				// On update, the document's own erogazione and fascicolo must belong to the
				// session unit, and a protected ('R') document is refused.
				int iTmp = CoDb.GetANumber(conn,"SELECT id_erz from td_docerz WHERE id_doc="+id_doc);
				if( iTmp > 0 && !check_op( conn, cxt, "edit_doc_from_unt", CoDb.GetANumber(conn,"SELECT id_unt FROM tp_erz WHERE id_erz="+iTmp) ) )
					return false;	// ***ERROR-RETURN
				iTmp = CoDb.GetANumber(conn,"SELECT id_fas from td_docfas WHERE id_doc="+id_doc);
				if( iTmp > 0 && !check_op( conn, cxt, "edit_doc_from_unt", CoDb.GetANumber(conn,"SELECT id_unt FROM td_fas WHERE id_fas="+iTmp) ) )
					return false;	// ***ERROR-RETURN
				if( CoDb.GetAString(conn,"SELECT fl_stato from td_doc WHERE id_doc="+id_doc) == "R" )
				{
					cxt.ErrorDefault("Il documento è protetto da qualsiasi modifica!");
					return false;	// ***ERROR-RETURN
				}
			}
			// Solve the linked RESOURCES key for FILE/ID_DOC
			for( int c=0; c<cxt.all.Count; c++ )
			{	// Transforms all the OLD links into CURRENT ones
				string oldLink = cxt.req.Files[cxt.all.GetKey(c)].FileName;
				// Example: id_doc 57 and a second uploaded file named foto.jpg give
				// a_57_2_foto.jpg. The number is the position in cxt.all plus one, so names are
				// unique within one save. This loop must run after a new id_doc is assigned.
				string newLink =  "a_"+id_doc+"_"+(c+1)+"_"+cxt.all.Get(c);
				cxt.all.Set(cxt.all.GetKey(c),newLink);
				// Every occurrence of the client-side file name in the submitted XML is rewritten
				// to the stored name.
				xml = xml.Replace( oldLink, newLink );
			}
			if( update )
			{
				cmd = conn.CreateCommand();
				sqlstr = "UPDATE td_doc SET id_ute="+cxt.uid;
				if( ds_doc.Length > 0 )
				{
					sqlstr += ",ds_doc=?";
					// The placeholders are positional, so ds_doc's parameter must be added first,
					// matching the place of its question mark in the SET list.
					CoDb.AddParam(cmd, "?", ds_doc);
				}
				sqlstr += ",dt_doc=?,xml_doc=?,dt_reg=? WHERE id_doc="+id_doc;
				CoDb.AddParamDate(cxt, cmd, "?", dt_doc);
				CoDb.AddParam(cmd, "?", xml);
				CoDb.AddParamDate(cxt, cmd, "?", DateTime.Now);				// Note: SQLSERVER date_format!
				cmd.CommandText = sqlstr;
				cmd.ExecuteNonQuery();
			}	// UPDATE
			else
			{	// INSERT
				// 1st:: check THIS type of document
				if( id_tpdoc == 0 )
				{
					cxt.ErrorDefault("Codice Tipo Documento non specificato!");
					return false;	// ***ERROR-RETURN
				}
				// 2nd:: check or find another source key
				if( id_fas == 0 && id_erz == 0 )
				{
					cxt.ErrorDefault("Manca l'indicazione del target (fascicolo o erogazione) del documento!");
					return false;	// ***ERROR-RETURN
				}
				// 3rd:: OK,now saves the header of referral document
				cmd = conn.CreateCommand();
				sqlstr  = "INSERT INTO td_doc (id_doc";
				if( ds_doc.Length > 0 )	sqlstr += ",ds_doc";
				sqlstr += ",dt_doc,id_tpdoc,xml_doc,id_ute,dt_reg) VALUES ("+id_doc;
				if( ds_doc.Length > 0 )
				{
					sqlstr += ",?";
					CoDb.AddParam(cmd, "?", ds_doc);
				}
				sqlstr += ",?,"+id_tpdoc+",?,"+cxt.uid+",?)";
				// The names given here do not bind by name. Parameters must be added in the same
				// order as the question marks, after the optional ds_doc one.
				CoDb.AddParamDate(cxt, cmd, "@dtd", dt_doc);
				CoDb.AddParam(cmd, "@xml", xml);
				CoDb.AddParamDate(cxt, cmd, "@dtr", DateTime.Now);
				cmd.CommandText = sqlstr;
				cmd.ExecuteNonQuery();
				// 4th:: insert the LINK between THIS and the ERZ
				if( id_fas > 0 )
					sqlstr = "INSERT INTO td_docfas (id_doc,id_fas) VALUES ("+id_doc+","+id_fas+")";
				else
					sqlstr = "INSERT INTO td_docerz (id_doc,id_erz) VALUES ("+id_doc+","+id_erz+")";
				cmd = conn.CreateCommand();
				cmd.CommandText = sqlstr;
				cmd.ExecuteNonQuery();
			}	// INSERT
			// Back to page SHOW
			return exec_show( conn, cxt );
		}	// END: exec_save

		/*	------------------------------------------------------------------------
			Executive for DELETE: where doc is set status = A, or deleted fisically
			Subroutine for exec: Main Proc. di Exec()
			------------------------------------------------------------------------
		*/
		private static bool exec_del( IDbConnection conn, CoWebContext cxt )
		{
			int cnt = 0, id_erz = 0, id_fas = 0, id_doc;
			// Mandatory field: id_doc
			id_doc = cxt.ReadNumber("id_doc");
			if( id_doc == 0 )
			{
				cxt.ErrorDefault("Codice Documento non specificato!");
				return false;	// ***ERROR-RETURN
			}
			// If set, must check id_erz
			id_erz = cxt.ReadNumber("id_erz");
			int iTmp = CoDb.GetANumber(conn,"SELECT id_erz from td_docerz WHERE id_doc="+id_doc);
			// The requested id_erz must equal the stored link exactly, with 0 meaning no link. A
			// request that omits an existing link, or names a different one, is rejected.
			if( id_erz != iTmp )
			{
				cxt.ErrorDefault("Codice Erogazione associata al Documento non correttamente specificato!");
				return false;	// ***ERROR-RETURN
			}
			// If set, must check id_fas
			id_fas = cxt.ReadNumber("id_fas");
			iTmp = CoDb.GetANumber(conn,"SELECT id_fas from td_docfas WHERE id_doc="+id_doc);
			if( id_fas != iTmp )
			{
				cxt.ErrorDefault("Codice Fascicolo associato al Documento non correttamente specificato!");
				return false;	// ***ERROR-RETURN
			}
			// Check har at least one non null flow
			if( id_erz == 0 && id_fas == 0 )
			{
				cxt.ErrorDefault("Il documento non e' agganciato a nessun fascicolo/erogazione!");
				return false;	// ***ERROR-RETURN
			}
			// If erz, check if the unt allow this operation
			if( id_erz > 0 )
			{
				iTmp = CoDb.GetANumber(conn,"SELECT id_unt FROM tp_erz WHERE id_erz="+id_erz);
				if( cxt.session.id_unt != iTmp )
				{
					cxt.ErrorDefault("Il documento appartiene ad una erogazione che non puo' essere modificata da questo contesto!");
					return false;	// ***ERROR-RETURN
				}
			}
			// If fas, check if the unt allow this operation
			if( id_fas > 0 )
			{
				iTmp = CoDb.GetANumber(conn,"SELECT id_unt FROM td_fas WHERE id_fas="+id_fas);
				if( cxt.session.id_unt != iTmp )
				{
					cxt.ErrorDefault("Il documento appartiene ad un fascicolo che non puo' essere modificato da questo contesto!");
					return false;	// ***ERROR-RETURN
				}
			}
			// check document if has field stato = 'R'
			string sqlstr = "SELECT fl_stato from td_doc WHERE id_doc="+id_doc;
			string fl_stato = CoDb.GetAString(conn, sqlstr );
			if( fl_stato == "R" )
			{	// if 'R' protect document from any ability to fisically delete it ...
				cxt.ErrorDefault("Il documento è protetto da qualsiasi modifica!");
				return false;	// ***ERROR-RETURN
			}
			// now, if present flags = A do not allow to do status change now, just delete the doc
			// but, if present value is null, then status change
			IDbCommand cmd;
			// Deletion happens in two stages. A document not yet 'A' is only marked 'A' in the
			// else branch, and a second delete on an 'A' document removes it physically. 'R'
			// documents were rejected above and reach neither path.
			if( fl_stato == "A" )
			{
				if( !check_op( conn, cxt, "delete_doc_2", id_doc ) )
					return false;	// ***ERROR-RETURN
				// still 'A' make sure this linking erz-doc is deleted
				cmd = conn.CreateCommand();
				// Link rows are removed before the td_doc header, and files only after all rows
				// are gone.
				if( id_erz > 0 )
				{
					cmd.CommandText = "DELETE FROM td_docerz WHERE id_doc="+id_doc;
					try {
						cmd.ExecuteNonQuery();
					} catch( System.Exception ex ) {
						cxt.ErrorDefault("Errore durante la cancellazione dei collegamenti del documento: "+ex.Message);
						return false;	// ***ERROR-RETURN
					}
				}
				if( id_fas > 0 )
				{
					cmd.CommandText = "DELETE FROM td_docfas WHERE id_doc="+id_doc;
					try {
						cmd.ExecuteNonQuery();
					} catch( System.Exception ex ) {
						cxt.ErrorDefault("Errore durante la cancellazione dei collegamenti del documento: "+ex.Message);
						return false;	// ***ERROR-RETURN
					}
				}
				// make sure there's no doc header ...
				cmd.CommandText = "DELETE FROM td_doc WHERE id_doc="+id_doc;
				cmd.ExecuteNonQuery();
				// remove ALL the related ATTACH files if present ...
				cnt = delete_all_files( conn, cxt, id_doc );
				cxt.Write( "appmessage","Il documento numero "+id_doc+" e' stato cancellato"
						  +(cnt>0? " con "+cnt+" file allegati!":"!") );
			}
			else
			{
				if( !check_op( conn, cxt, "delete_doc_1", id_doc ) )
					return false;	// ***ERROR-RETURN
				// 1st:: ASSUMPTION: no fl_stato of the DOC is clean
				cmd = conn.CreateCommand();
				cmd.CommandText = "UPDATE td_doc SET fl_stato='A', id_ute="+cxt.uid+",dt_reg=? WHERE id_doc="+id_doc;
				CoDb.AddParamDate(cxt, cmd, "@dtr", DateTime.Now);
				cmd.ExecuteNonQuery();
				cxt.Write( "appmessage","Il documento numero "+id_doc+" e' stato annullato!");
			}
			if( id_erz > 0 )
			{   // Back to page erz::edit
				cxt.Write( "id_erz",id_erz );
				return CoAppErz.exec_edit( conn, cxt );
			}
			if( id_fas > 0 )
			{   // Back to page fas::edit
				cxt.Write( "id_fas",id_fas );
				return CoAppFas.exec_edit( conn, cxt );
			}
			cxt.ErrorDefault("Il documento cancellato non era collegato a nessun fascicolo/erogazione!");
			return false;	// ***ERROR-RETURN
		}	// END: Exec del

		/*	------------------------------------------------------------------------
			Executive for STATUS: apply uneliminable document status, FLAG 'R'
			Subroutine for exec: Main Proc. di Exec()
			------------------------------------------------------------------------
		*/
		private static bool exec_status( IDbConnection conn, CoWebContext cxt )
		{	// check required fields
			int id_doc = cxt.ReadNumber("id_doc");
			// The links are read from the database, not taken from the request.
			int id_erz = CoDb.GetANumber(conn,"SELECT id_erz from td_docerz WHERE id_doc="+id_doc);
			int id_fas = CoDb.GetANumber(conn,"SELECT id_fas from td_docfas WHERE id_doc="+id_doc);
			// Check har at least one non null flow
			if( id_erz == 0 && id_fas == 0 )
			{
				cxt.ErrorDefault("Il documento non e' agganciato a nessun fascicolo/erogazione!");
				return false;	// ***ERROR-RETURN
			}
			// If erz, check if the unt allow this operation
			if( id_erz > 0 )
			{
				int iTmp = CoDb.GetANumber(conn,"SELECT id_unt FROM tp_erz WHERE id_erz="+id_erz);
				if( cxt.session.id_unt != iTmp )
				{
					cxt.ErrorDefault("Il documento appartiene ad una erogazione che non puo' essere modificata da questo contesto!");
					return false;	// ***ERROR-RETURN
				}
			}
			// If fas, check if the unt allow this operation
			if( id_fas > 0 )
			{
				int iTmp = CoDb.GetANumber(conn,"SELECT id_unt FROM td_fas WHERE id_fas="+id_fas);
				if( cxt.session.id_unt != iTmp )
				{
					cxt.ErrorDefault("Il documento appartiene ad un fascicolo che non puo' essere modificato da questo contesto!");
					return false;	// ***ERROR-RETURN
				}
			}
			// check the status of delete ability
			string fl_stato = CoDb.GetAString(conn,"SELECT fl_stato from td_doc WHERE id_doc="+id_doc);
			if( fl_stato == "R" )
			{
				cxt.ErrorDefault("Il documento e' gia' protetto da qualsiasi modifica!");
				return false;	// ***ERROR-RETURN
			}
			// An annulled document cannot be protected, so 'R' is set only from other states. Once
			// set, 'R' blocks both save and delete.
			if( fl_stato == "A" )
			{
				cxt.ErrorDefault("Impossibile proteggere un documento annullato!");
				return false;	// ***ERROR-RETURN
			}
			// make it unmodificable
			IDbCommand cmd = conn.CreateCommand();
			cmd.CommandText = "UPDATE td_doc SET fl_stato='R', id_ute="+cxt.uid+",dt_reg=? WHERE id_doc="+id_doc;
			CoDb.AddParamDate(cxt, cmd, "@dtr", DateTime.Now);
			cmd.ExecuteNonQuery();
			cxt.Write("appmessage","Il documento numero "+id_doc+" e' ora protetto da ogni ulteriore modifica!");
			// back to page show, once again
			if( id_erz > 0 )
			{   // Back to page erz::edit
				cxt.Write("id_erz",id_erz);
				return CoAppErz.exec_edit( conn, cxt );
			}
			if( id_fas > 0 )
			{   // Back to page fas::edit
				cxt.Write("id_fas",id_fas);
				return CoAppFas.exec_edit( conn, cxt );
			}
			cxt.ErrorDefault("Il documento non era collegato a nessun fascicolo/erogazione!");
			return false;	// ***ERROR-RETURN
		}	// END: Exec context

		/*	------------------------------------------------------------------------
			Executive for LINK: linking a doc to an erogazione
			this function requires a TARGET doc AND a SOURCE id erz
			------------------------------------------------------------------------
		*/
		private static bool exec_link( IDbConnection conn, CoWebContext cxt )
		{	// check required fields
			int id_doc = cxt.ReadNumber("id_doc");
			int id_erz = cxt.ReadNumber("id_erz");
			if( CoDb.GetANumber(conn,"SELECT id_doc FROM td_doc WHERE id_doc="+id_doc) == 0 )
			{
				cxt.ErrorDefault("Il Documento specificato e' inesistente");
				return false;	// ***ERROR-RETURN
			}
			// the erz must exist and belong to the current unt
			int iTmp = CoDb.GetANumber(conn,"SELECT id_unt FROM tp_erz WHERE id_erz="+id_erz);
			if( iTmp == 0 )
			{
				cxt.ErrorDefault("Erogazione specificata inesistente!");
				return false;	// ***ERROR-RETURN
			}
			if( cxt.session.id_unt != iTmp )
			{
				cxt.ErrorDefault("L'erogazione non puo' essere modificata da questo contesto!");
				return false;	// ***ERROR-RETURN
			}
			// check the link is not already there
			if( CoDb.Exists(conn,"SELECT id_doc FROM td_docerz WHERE id_doc="+id_doc+" and id_erz="+id_erz) )
			{
				cxt.ErrorDefault("Il documento e' gia' collegato a questa erogazione!");
				return false;	// ***ERROR-RETURN
			}
			// the document's own fascicolo/erogazione must be of the current unt and of the patient of the erz
			string sOther = " and (x.id_unt<>"+cxt.session.id_unt+" or x.id_ana<>"+CoDb.GetANumber(conn,"SELECT id_ana FROM tp_erz WHERE id_erz="+id_erz)+")";
			if( CoDb.Exists(conn,"SELECT x.id_fas FROM td_docfas d, td_fas x WHERE d.id_doc="+id_doc+" and d.id_fas=x.id_fas"+sOther)
			 || CoDb.Exists(conn,"SELECT x.id_erz FROM td_docerz d, tp_erz x WHERE d.id_doc="+id_doc+" and d.id_erz=x.id_erz"+sOther) )
			{
				cxt.ErrorDefault("Il documento appartiene ad un fascicolo/erogazione di un'altra unita' o di un altro assistito!");
				return false;	// ***ERROR-RETURN
			}
			IDbCommand cmd = conn.CreateCommand();
			cmd.CommandText = "INSERT INTO td_docerz (id_doc,id_erz) VALUES ("+id_doc+","+id_erz+")";
			cmd.ExecuteNonQuery();
			cxt.Write("appmessage","Il documento numero "+id_doc+" e' ora collegato all'erogazione numero "+id_erz+"!");
			// Back to page erz::edit
			cxt.Write("id_erz",id_erz);
			return CoAppErz.exec_edit( conn, cxt );
		}	// END: Exec link

		/*	------------------------------------------------------------------------
			Executive for exec: Main Proc. di Exec()
			NOTE: NOT TIED(VINCOLATO) TO ANY TARGET
			------------------------------------------------------------------------
		*/
		private static bool exec_show( IDbConnection conn, CoWebContext cxt )
		{
			// check required fields
			string sqlstr;
			string xml;
			int id_doc = cxt.ReadNumber("id_doc");
			if( id_doc == 0 )
			{
				cxt.ErrorDefault("Codice Documento non specificato!");
				return false;	// ***ERROR-RETURN
			}
			// the page carries the document's own fascicolo/erogazione, as exec_del requires them
			cxt.Write("id_erz",CoDb.GetANumber(conn,"SELECT id_erz from td_docerz WHERE id_doc="+id_doc));
			cxt.Write("id_fas",CoDb.GetANumber(conn,"SELECT id_fas from td_docfas WHERE id_doc="+id_doc));
			int id_tmplt = cxt.ReadNumber("id_tmplt");
			// Find the document type for the list of available templates
			sqlstr  = "SELECT td.id_tmplt FROM td_doc d, td_tpdoc td";
			sqlstr += " WHERE d.id_doc="+id_doc+" and d.id_tpdoc=td.id_tpdoc";
			int tpdoc_tmplt = CoDb.GetANumber(conn,sqlstr);
			// A result of 0 means the document, its type, or the type's template was not found.
			if( tpdoc_tmplt == 0 )
			{
				cxt.ErrorDefault("Il Documento specificato e' inesistente");
				return false;	// ***ERROR-RETURN
			}
			// Without an explicit id_tmplt, the template of the document's type is used.
			if( id_tmplt == 0 )	id_tmplt = tpdoc_tmplt;
			sqlstr = "SELECT xml_tmplt FROM td_tmplt WHERE id_tmplt="+id_tmplt;
			xml = CoDb.GetAString(conn, sqlstr);
			if( xml.Length == 0 )
			{
				cxt.ErrorDefault("Il Template selezionato e' inesistente");
				return false;	// ***ERROR-RETURN
			}
			// The (%lres%) marker in both the template and the document is replaced by the logical
			// resource path.
			cxt.Write("xsl_tmplt",xml.Replace("(%lres%)",cxt.resLogicalPath));
			// get XML in document
			sqlstr = "SELECT xml_doc FROM td_doc WHERE id_doc="+id_doc;
			xml = CoDb.GetAString(conn, sqlstr);
			if( xml.Length == 0 )
			{
				cxt.ErrorDefault("Il Documento e' vuoto!");
				return false;	// ***ERROR-RETURN
			}
			cxt.Write("xml_doc",xml.Replace("(%lres%)",cxt.resLogicalPath));
			// prepare the template options
			sqlstr = "SELECT id_tmplt, ds_tmplt FROM td_tmplt WHERE id_tmplt="+tpdoc_tmplt+" or id_dom IS NULL";
			cxt.Write("template_option_list",CoDb.MakeOptionList(conn,sqlstr,id_tmplt, true));
			// Prepare the return template
			cxt.tmplMain = "doc\\docview.aspx";
			return true;
		}	// END: Exec context

	}	// ***END CLASS CoAppDoc***
}	// END NAMESPACE
