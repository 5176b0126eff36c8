<p>Iniziate fino al <input type="text" name="dt_stop" value="<%.dt_stop%>" placeholder="gg/mm/aaaa" size="10"/>
<input type="button" value="Filtra" onclick="fSubmit(frm,'sys','ses')"/>
<input type="hidden" name="tg_ses"/> <span id="sel"></span>
<input type="button" value="Richieste" onclick="fSubmit(frm,'sys','req')"/>
<input type="button" value="Elimina la sessione" onclick="if(frm.tg_ses.value)fSubmit(frm,'sys','sesdel')"/></p>
<table><%ses_table%></table>
<script>function X(dt,id){fSet(frm,'tg_ses',id);document.getElementById('sel').textContent='Sessione '+id+' del '+dt;}</script>
