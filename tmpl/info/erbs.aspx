<p><%.warning%></p>
<input type="hidden" name="id_erb"/>
<%?xml_erbs?info\erbs.xsl%>
