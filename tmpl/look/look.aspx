<%!look\lookpage.aspx!head%>
<%!look\lookpage.aspx!mask%>
<table><%look_table%></table>
<%!look\lookpage.aspx!foot%>
