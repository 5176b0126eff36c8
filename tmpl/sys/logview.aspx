<p>Fino al <input type="text" name="dt_stop" value="<%.dt_stop%>" placeholder="gg/mm/aaaa" size="10"/>
<input type="button" value="Filtra" onclick="fSubmit(frm,'sys','log')"/>
<input type="hidden" name="id_log"/> <span id="sel"></span>
<input type="button" value="Elimina la registrazione" onclick="if(frm.id_log.value)fSubmit(frm,'sys','logdel')"/></p>
<table><%log_table%></table>
<script>function X(id,dt){fSet(frm,'id_log',id);document.getElementById('sel').textContent='Registrazione #'+id+' del '+dt;}</script>
