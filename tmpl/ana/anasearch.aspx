<table>
<tr><td>Codice fiscale</td><td><input type="text" name="codicefiscale" value="<%.codicefiscale%>" maxlength="16"/></td></tr>
<tr><td>Cognome</td><td><input type="text" name="cognome" value="<%.cognome%>"/> <label><input type="checkbox" name="exactcognome" value="S"/> esatto</label></td></tr>
<tr><td>Nome</td><td><input type="text" name="nome" value="<%.nome%>"/> <label><input type="checkbox" name="exactnome" value="S"/> esatto</label></td></tr>
<tr><td>Sesso</td><td><select name="sesso"><option value=""></option><option value="M">M</option><option value="F">F</option></select></td></tr>
<tr><td>Data di nascita</td><td><input type="text" name="dt_nascita" value="<%.dt_nascita%>" placeholder="gg/mm/aaaa" maxlength="10"/></td></tr>
<tr><td>Comune di nascita</td><td><input type="hidden" name="id_comnas" id="id_comnas" value="<%.id_comnas%>"/><input type="text" id="ds_comnas" value="<%.ds_comnas%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('comnas','id_comnas','ds_comnas')"/></td></tr>
</table>
<input type="hidden" name="global" value="<%.global%>"/>
<p><input type="button" id="cerca" value="Cerca" onclick="fSubmit(frm,'ana','list')"/>
<input type="button" value="Nuova anagrafica" onclick="fSubmit(frm,'ana','edit')"/></p>
<script>if(frm.global.value) document.getElementById('cerca').value='Cerca in anagrafe estesa';</script>
