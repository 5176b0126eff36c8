<p>La sessione di lavoro di <%_nickname%> e' terminata.</p>
<p><a href="ixrovio.aspx">Nuova sessione</a> - <a href="stubs/login.aspx?esci=1">Esci</a></p>
