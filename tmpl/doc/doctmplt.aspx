<table>
<tr class="reverse"><td>Modulo di visualizzazione</td><td>Dominio</td></tr>
<%tmplt_list%>
</table>
<input type="hidden" name="id_tmplt" value="<%.id_tmplt%>"/>
<table>
<tr><td>Descrizione</td><td><input type="text" name="ds_tmplt" value="<%.ds_tmplt%>" size="50"/></td></tr>
<tr><td>Foglio XSLT</td><td><textarea name="xml" rows="20" cols="100"><%.xml%></textarea></td></tr>
</table>
<p><input type="button" value="Salva" onclick="fSubmit(frm,'doc','tmplt')"/>
<input type="button" value="Nuovo" onclick="lfClick('')"/></p>
<script>
function lfClick(id){fSet(frm,'id_tmplt',id);fSet(frm,'ds_tmplt','');fSet(frm,'xml','');fSubmit(frm,'doc','tmplt');}
</script>
