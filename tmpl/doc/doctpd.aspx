<table>
<tr class="reverse"><td>Tipo di documento</td><td>Modulo di visualizzazione</td><td>Dominio</td></tr>
<%tpdoc_list%>
</table>
<input type="hidden" name="id_tpdoc" value="<%.id_tpdoc%>"/>
<table>
<tr><td>Descrizione</td><td><input type="text" name="ds_tpdoc" value="<%.ds_tpdoc%>" size="50"/></td></tr>
<tr><td>Visualizzazione</td><td><select name="id_tmplt"><%template_option_list%></select></td></tr>
<tr><td>Struttura XML</td><td><textarea name="xml" id="xml" rows="20" cols="100"><%.xml%></textarea></td></tr>
<tr><td>Elemento da tabella</td><td><select id="cd_tab"><%tabs_option_list%></select>
<input type="button" value="Inserisci" onclick="lfTab()"/></td></tr>
</table>
<p><input type="button" value="Salva" onclick="fSubmit(frm,'doc','tpdoc')"/>
<input type="button" value="Nuovo" onclick="lfClick('')"/></p>
<script>
function lfClick(id){fSet(frm,'id_tpdoc',id);fSet(frm,'ds_tpdoc','');fSet(frm,'xml','');fSubmit(frm,'doc','tpdoc');}
function lfTab(){var x=document.getElementById('xml'),c=document.getElementById('cd_tab').value,p=x.selectionStart;
if(c) x.value=x.value.substring(0,p)+"<element name='"+c.toLowerCase()+"' type='lookup' context='"+c+"' />"+x.value.substring(p);}
</script>
