<%@ Page Language="C#" %>
<%-- STAND-IN: sostituisce il servizio di autenticazione aziendale, che non fa parte di IxroVio.
     Chiede un nome e un codice fiscale e rilascia il ticket Forms (Ticket.UserData = codice fiscale);
     e' IxroVio a decidere poi se quel codice fiscale e' di un suo utente. ?esci=1 chiude l'autenticazione. --%>
<script runat="server">
void Page_Load(object sender, EventArgs e) {
  if (Request.QueryString["esci"] != null) { FormsAuthentication.SignOut(); Response.Redirect("login.aspx"); }
  if (Request.HttpMethod != "POST") return;
  string nome = (Request.Form["nome"] ?? "").Trim(), cf = (Request.Form["codicefiscale"] ?? "").Trim().ToUpper();
  if (nome.Length == 0 || cf.Length == 0) return;
  FormsAuthenticationTicket t = new FormsAuthenticationTicket(1, nome, DateTime.Now, DateTime.Now.AddHours(12), false, cf);
  Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, FormsAuthentication.Encrypt(t)));
  Response.Redirect("../ixrovio.aspx");
}
</script>
<html><head><meta charset="utf-8"/><title>IxroVio - Accesso</title></head>
<body><h2>IxroVio - Accesso (servizio di autenticazione sostitutivo)</h2>
<form method="post" action="login.aspx">
<p>Nome <input type="text" name="nome"/></p>
<p>Codice fiscale <input type="text" name="codicefiscale" maxlength="16"/></p>
<p><input type="submit" value="Entra"/></p>
</form></body></html>
