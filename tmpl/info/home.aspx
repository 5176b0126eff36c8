<p><%ds_untger%></p>
<input type="hidden" name="id_untger" value="<%.id_untger%>"/><input type="hidden" name="id_erb"/>
<table>
<tr><td>Unita' operativa</td><td><select name="id_unt" onchange="fSubmit(frm,'info','main')"><%untlist%></select></td></tr>
<tr><td>Tipo di attivita'</td><td><select name="id_tpatt"><%tpattlist%></select></td></tr>
<tr><td>Attivita'</td><td><input type="hidden" name="id_att" id="id_att" value="<%.id_att%>"/><input type="text" id="ds_att" value="<%.ds_att%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('att','id_att','ds_att')"/></td></tr>
</table>
<p><input type="button" value="Cerca i servizi" onclick="fSubmit(frm,'info','erbs')"/></p>
