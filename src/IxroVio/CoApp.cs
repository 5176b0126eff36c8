using System;
using System.Data;
using System.Web;

using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace IxroVio {
/** Classe di utilità per l'implementazione delle applicazioni IxroVio
 */
public class CoApp {
  /// <summary>
  /// The authorization check runs before dispatch, so a tag/prm pair that is not authorized never
  /// reaches a module. The echoed pair comes from the request, which is why it is HTML-encoded.
  /// </summary>
  public static bool Exec(IDbConnection conn, CoWebContext cxt) {
    if (!CoDb.CheckRequest(conn, cxt)) {
      cxt.ErrorDefault("La funzionalità richiesta (" +
        HttpUtility.HtmlEncode(cxt.tag+"/"+cxt.prm)+") non risulta fra quelle autorizzate !");
      return false;
    }
    // Tags are matched exactly and case-sensitively. Any other tag falls through to the error
    // below and returns false.
    switch (cxt.tag) {
      case "welcome": return  CoAppWelcome.Exec(conn, cxt);
      case "ana":     return  CoAppAna.Exec(conn, cxt);
      case "svc":     return  CoAppSvc.Exec(conn, cxt);
      case "per":     return  CoAppPer.Exec(conn, cxt);
      case "erz":     return  CoAppErz.Exec(conn, cxt);
      case "fas":     return  CoAppFas.Exec(conn, cxt);
      case "look":    return  CoAppLook.Exec(conn, cxt);
      case "doc":     return  CoAppDoc.Exec(conn, cxt);
      case "info":    return  CoAppInfo.Exec(conn, cxt);
      case "sys":     return  CoAppSys.Exec(conn, cxt);
      case "cfg":     return  CoAppCfg.Exec(conn, cxt);
      case "acm":     return  CoAppAcm.Exec(conn, cxt);
      case "xio":     return  CoAppXio.Exec(conn, cxt);
    }
    cxt.ErrorDefault("Il modulo [" + cxt.tag + "] non è stata ancora attivato su questo sistema !");
    return false;
  }

  /** Verifica se passato è un numero in format valido.
   * Nota: NON riconosce una virgola o un punto come indicatore di possibili decimali
   */
  public static bool utIsNumber(string s) {
    try {
      // Null and empty strings are rejected before parsing. Anything Int32.Parse refuses also
      // yields false, including "1,5", "1.5" and values outside the Int32 range.
      if (s==null || s.Length==0) return false;
      Int32.Parse(s);
      return true;
    } catch (Exception) {
      return false;
    }
  }

  /** Tenta la conversione della stringa in un numero */
  public static int utString2Number(string s) {
    // Null, non-numeric or overflowing input all return 0, so callers cannot tell a real "0" from
    // a failed parse.
    try {
      return Int32.Parse(s);
    } catch (Exception) {
      return 0;
    }
  }

  /** Data una stringa di valori separati da
   * delimitatore estrae l'n-esimo valore dopo
   * ogni delimitatore.
   */
  public static string utChoose(string values, int position, string separator) {
    // Only the first character of separator is used, and an empty separator throws. Example:
    // ("a;b;c", 1, ";") gives "b", while a position of 3 or -1 gives an empty string.
    char[] delimiter = {','};
    if (separator[0]!=delimiter[0]) delimiter[0] = separator[0];
    string[] whole = values.Split(delimiter);
    if (position<0 || position>=whole.Length) return String.Empty;
    else return whole[position];
  }

}//CoApp

}//namespace
