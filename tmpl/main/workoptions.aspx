<table>
<tr><td>Unita' operativa</td><td><select name="id_unt"><%unt_option_list%></select></td>
<td><input type="button" value="Imposta" onclick="fSet(frm,'what','unt');fSubmit(frm,'welcome','wosave')"/></td></tr>
<tr><td>Ruolo</td><td><select name="id_ris"><%ris_option_list%></select></td>
<td><input type="button" value="Imposta" onclick="fSet(frm,'what','ris');fSubmit(frm,'welcome','wosave')"/></td></tr>
<tr><td>Contratto</td><td><select name="id_ctr"><%ctr_option_list%></select></td>
<td><input type="button" value="Imposta" onclick="fSet(frm,'what','ctr');fSubmit(frm,'welcome','wosave')"/></td></tr>
<tr><td>Attivita'</td><td><input type="hidden" name="id_att" id="id_att" value="<%_id_att%>"/><input type="text" id="ds_att" value="<%_ds_att%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('att','id_att','ds_att')"/></td>
<td><input type="button" value="Imposta" onclick="fSet(frm,'what','att');fSubmit(frm,'welcome','wosave')"/></td></tr>
</table>
<input type="hidden" name="what"/><input type="hidden" name="from" value="woedit"/>
