<html>
<head><title>IxroVio - Errore</title>
<%!main\head.aspx%>
</head>
<body>
<h2>IxroVio - Errore</h2>
<p class="err"><%_errormsg%></p>
<p><a href="ixrovio.aspx">Torna alla pagina principale</a></p>
</body>
</html>
