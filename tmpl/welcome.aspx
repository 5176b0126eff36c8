<h3>Benvenuto <%_nickname%></h3>
<table>
<tr><td>Applicazione</td><td><select name="app" id="app"><%app_option_list%></select>
<input type="button" value="Avvia" onclick="var v=frm.app.value.split(':');fSet(frm,'start_id',v[0]);fSet(frm,'start_root',v[1]);fSubmit(frm,'welcome','start')"/></td></tr>
<tr><td>Unita' operativa</td><td><select name="id_unt" onchange="fSet(frm,'what','unt');fSubmit(frm,'welcome','wosave')"><%unt_option_list%></select></td></tr>
<tr><td>Ruolo</td><td><select name="id_ris" onchange="fSet(frm,'what','ris');fSubmit(frm,'welcome','wosave')"><%ris_option_list%></select></td></tr>
</table>
<input type="hidden" name="start_id"/><input type="hidden" name="start_root"/>
<input type="hidden" name="what"/><input type="hidden" name="from" value="welcome"/>
<p><a href="#" onclick="fSubmit(frm,'welcome','woedit')">Preferenze di lavoro</a></p>
<p><small>Sessione <%_sid%> del <%siddate%> - <%assembly_name%> <%assembly_version%> - <%_servermsg%></small></p>
