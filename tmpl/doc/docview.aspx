<html>
<head>
<title>IxroVio - Documento <%id_doc%></title>
<%!main\head.aspx%>
</head>
<body>
<p class="err"><%_errormsg%></p>
<form name="frm" id="frm" method="post" action="ixrovio.aspx">
<input type="hidden" name="_tag" value="doc"/><input type="hidden" name="_prm" value="show"/>
<input type="hidden" name="id_doc" value="<%id_doc%>"/>
<input type="hidden" name="id_fas" value="<%.id_fas%>"/><input type="hidden" name="id_erz" value="<%.id_erz%>"/>
<p>Documento n.ro <%id_doc%> - visualizza con <select name="id_tmplt" onchange="fSubmit(frm,'doc','show')"><%template_option_list%></select>
<input type="button" value="Modifica" onclick="fSubmit(frm,'doc','edit_upd')"/>
<input type="button" value="Proteggi" onclick="fSubmit(frm,'doc','status')"/>
<input type="button" value="Elimina" onclick="if(confirm('Annullare o eliminare il documento?'))fSubmit(frm,'doc','del')"/>
<input type="button" value="Indietro" onclick="fSubmit(frm,frm.id_erz.value?'erz':'fas','edit')"/></p>
</form>
<hr/>
<%?xml_doc?xsl_tmplt%>
</body>
</html>
