<%!look\lookpage.aspx!head%>
<%!look\lookpage.aspx!mask%>
<table><tr class="reverse"><td>Comune</td><td>Codice catastale</td></tr>
<%lookext_table%></table>
<%!look\lookpage.aspx!foot%>
