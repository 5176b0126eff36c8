/*
 * Builds a navigation bar as a one-row HTML table. Fixed back, Home, Logout and forward cells
 * surround the menu items chosen by the application code. Each menu item calls the client-side
 * fSubmit with the form and two strings, and Logout calls _logout.
 */
namespace IxroVio{
public class CoMenu {

/// <summary>
/// Cells appear left to right in the order they are appended: corner image, back, Home, application
/// items, Logout, forward.
/// </summary>
public static string GetMenuBar(int app) {
	string tmp="<table border='0' align='center' cellpadding='0' cellspacing='0' width='100%'><tr>\n";
	tmp+="<td valign='bottom'><img border='0' width='8' src='../res/pic_round_sw.gif' alt=''/></td>\n";
	tmp+="<td align='center'><a href=\"javascript:window.history.back()\" title='pagina precedente'><img border='0' src='../res/left.gif'/></a></td>\n";
	// Home submits with two empty strings.
	tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'','')\" title='pagina principale'>Home</a></td>\n";
	tmp+=localMenuBar(app);
	tmp+="<td align='center'><a class='menu' href='#' onclick=\"_logout()\" title='chiudi sessione'>Logout</a></td>\n";
	tmp+="<td align='center'><a href=\"javascript:window.history.forward()\" title='pagina successiva'><img border='0' src='../res/right.gif'/></a></td>\n";
	tmp+="</tr></table>\n";
	return tmp;
}

/// <summary>
/// Each of the codes 1, 20, 30, 40, 50, 55 and 60 appends its own fixed set of cells. Code 55
/// repeats the first two items of code 50.
/// </summary>
static string localMenuBar(int app) {
	string tmp=string.Empty;
	switch(app) {
		case 1:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'info','main')\" title='chiosco informativo'>Informazioni</a></td>\n";
			break;
		case 20:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'sys','log')\" title='log di sistema'>Log</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'sys','ses')\" title='registro delle sessioni'>Sessioni</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'sys','req')\" title='registro delle richieste'>Richieste</a></td>\n";
			break;
		case 30:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'xio','menu')\" title='funzioni autorizzate'>Menu</a></td>\n";
			break;
		case 40:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'ana','search')\" title='soggetti'>Anagrafe</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'cfg','menus')\" title='utenti e strutture'>Strutture</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'cfg','menua')\" title='abilitazioni'>Abilitazioni</a></td>\n";
			break;
		case 50:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'ana','search')\" title='ricerca in anagrafe'>Anagrafe</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'ana','card')\" title='cartella di reparto del paziente corrente'>Cartella</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'svc','list')\" title='pazienti in carico alla U.O.'>Servizio</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'svc','search')\" title='ricerca documenti'>Elenchi</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'cfg','menuh')\" title='configurazione dei servizi sanitari'>Strumenti</a></td>\n";
			break;
		case 55:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'ana','search')\" title='ricerca in anagrafe'>Anagrafe</a></td>\n";
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'ana','card')\" title='cartella di reparto del paziente corrente'>Cartella</a></td>\n";
			break;
		case 60:
			tmp+="<td align='center'><a class='menu' href='#' onclick=\"fSubmit(frm,'acm','menu')\" title='funzioni autorizzate'>Menu</a></td>\n";
			break;
		// Any other code gets a plain text cell with no link.
		default:
			tmp+="<td align='center'>Menu di Applicazione Non Gestito</td>";
			break;
	}
	return tmp;
}

}

} // namespace IxroVio
