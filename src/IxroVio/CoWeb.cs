/*
 * Posts usr, app and info as a form to a fixed remote logging endpoint with WebClient, returning
 * true when the post completes.
 */
using System.Web;
using System.Net;
using System.Collections.Specialized;

namespace IxroVio {
public class CoWeb {

   //==============================================================================
   public static bool webUtLog(string val_usr, string val_app, string val_info, ref string err) {
   //------------------------------------------------------------------------------

      WebClient web=new WebClient();
      NameValueCollection dataSend=new NameValueCollection();
   
      dataSend.Add("usr", val_usr);
      dataSend.Add("app", val_app);
      // info is HTML-encoded before sending.
      dataSend.Add("info", HttpUtility.HtmlEncode(val_info));
   
      try {
         web.UploadValues("http://www.logservice.example/services/log/","POST",dataSend);
      }

      catch(WebException e) {
         // A connection failure returns false with err unchanged; other web errors also put their
         // message into err.
         if(e.Status!=WebExceptionStatus.ConnectFailure) err="LogErr: "+e.Message;
         return(false);
      }

      finally {
         web.Dispose();
      }

      return(true);
   }

}
}
