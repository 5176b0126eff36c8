/*
 * Builds the service identity on construction: assembly name and version, an id taken from the
 * system directory's creation time, and an XML summary of machine, OS, user and working directory,
 * which are then sent to the remote log through CoWeb.webUtLog. ToString joins name, version,
 * start time and id.
 */
using System;
using System.IO;
using System.Web;
using System.Text;
using System.Reflection;
using System.Xml.XPath;
using System.Data;

namespace IxroVio {
//##############################################################################
//==============================================================================
public class CoWebServer {
//==============================================================================

   public string id,ver,info,name;
   public DateTime started;

   //===========================================================================
   public CoWebServer() {
   //===========================================================================
      started=DateTime.Now;
      string syspath=System.Environment.SystemDirectory;
      // Falls back to the root of the current directory when SystemDirectory is empty.
      DirectoryInfo dir=new DirectoryInfo(syspath.Length>0?syspath:Path.GetPathRoot(Environment.CurrentDirectory));

      try {
         Assembly myAssembly=Assembly.GetExecutingAssembly();
         AssemblyName myAssemblyName=myAssembly.GetName();
         name=myAssemblyName.Name;
         ver=myAssemblyName.Version.ToString();
         DateTime ct=dir.CreationTime;
         // The id is the directory's creation time in ticks, so it repeats across restarts on the
         // same machine.
         id=Convert.ToString(ct.Ticks);
         info="<info>\n<id name='"+System.Environment.MachineName+"'"
                         +" date='"+ct.ToString("dd/MM/yyyy HH:mm:ss")+"'>"+id+"</id>\n"
                   +"<service version='"+ver+"'"
                             +" start='"+(Environment.TickCount/60000)+"'>"+name+"</service>\n"
                   +"<os>"+Environment.OSVersion+"</os>\n"
                   +"<user dom='"+Environment.UserDomainName+"'>"+System.Environment.UserName+"</user>\n"
                   +"<cwd>"+Environment.CurrentDirectory+"</cwd>\n"
         +"</info>";
      } catch(Exception ex) {
         // On failure id holds the error text and info stays null.
         id="SysChkErr: "+ex.Message;
      }

      // id is passed as usr and as the error target, so a log error replaces id with its LogErr
      // message before "\nNoLog" is appended.
      if(!CoWeb.webUtLog(id,name,info,ref id)) id+="\nNoLog";

   } //CoWebServer()


   //===========================================================================
   public override string ToString() {
   //===========================================================================
         return(name
                +" - "+ver
                +" - "+started.ToString("HH:mm:ss")
                +" - "+id
                );
   }

} //class CoWebServer

}
