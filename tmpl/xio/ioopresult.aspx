<h3><%ds_ioop%></h3>
<p><%esito%></p>
<table><%list_table%></table>
<p><input type="button" value="Operazioni autorizzate" onclick="fSubmit(frm,'xio','list')"/></p>
