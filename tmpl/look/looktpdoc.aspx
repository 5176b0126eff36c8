<%!look\lookpage.aspx!head%>
<input type="hidden" name="id_att" value="<%.id_att%>"/>
<table><%looktpdoc_table%></table>
<%!look\lookpage.aspx!foot%>
