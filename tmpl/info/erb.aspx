<%?xml_erb?info\erb.xsl%>
<p><input type="button" value="Informazioni" onclick="fSubmit(frm,'info','main')"/></p>
