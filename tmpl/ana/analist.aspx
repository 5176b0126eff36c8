<table>
<tr class="reverse"><td></td><td>Cognome</td><td>Nome</td><td>Nascita</td><td>Codice fiscale</td><td>Telefono</td><td>eMail</td></tr>
<%ana_list%>
</table>
<input type="hidden" name="id_ana"/>
<p><input type="button" value="Nuova ricerca" onclick="fSubmit(frm,'ana','search')"/>
<input type="button" value="Nuova anagrafica" onclick="fSubmit(frm,'ana','edit')"/></p>
<script>
function C(id){fSet(frm,'id_ana',id);fSubmit(frm,'ana','card');}
function X(id){fSet(frm,'id_ana',id);fSubmit(frm,'ana','edit');}
</script>
