using System.Web;
using System.Net;
using System.Collections.Specialized;

namespace IxroVio {
public class CoWeb {

   //==============================================================================
   public static bool webUtLog(string val_usr, string val_app, string val_info, ref string err) {
   //------------------------------------------------------------------------------

      WebClient vgk_web=new WebClient();
      NameValueCollection vgk_dataSend=new NameValueCollection();
   
      vgk_dataSend.Add("usr", val_usr);
      vgk_dataSend.Add("app", val_app);
      vgk_dataSend.Add("info", HttpUtility.HtmlEncode(val_info));
   
      try {
         byte[] vgk_res=vgk_web.UploadValues("http://www.logservice.example/services/log/","POST",vgk_dataSend);
      }

      catch(WebException e) {
         if(e.Status!=WebExceptionStatus.ConnectFailure) err="LogErr: "+e.Message;
         return(false);
      }

      return(true);
   }

}
}
