<h3><%nominativo%></h3>
<table><%history_table%></table>
