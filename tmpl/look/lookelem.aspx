<%!look\lookpage.aspx!head%>
<h4><%ds_tab%></h4>
<input type="hidden" name="cd_tab" value="<%.cd_tab%>"/>
<p>Codice <input type="text" name="cd_mask" value="<%.cd_mask%>" size="6"/> Descrizione <input type="text" name="ds_mask" value="<%.ds_mask%>"/> <input type="submit" value="Cerca"/></p>
<table><%lookelem_table%></table>
<%!look\lookpage.aspx!foot%>
