<p>Sessione <input type="text" name="tg_ses" value="<%tg_ses%>" size="16"/> <%.msg%>
<input type="button" value="Mostra" onclick="fSubmit(frm,'sys','req')"/></p>
<table><%req_table%></table>
