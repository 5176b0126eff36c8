<table>
<tr><td>Cerca</td><td><select name="type" onchange="lfCrit()"><option value="fas">Fascicoli</option><option value="erz">Erogazioni</option></select>
<select name="criterio"></select></td></tr>
<tr><td>Dal</td><td><input type="text" name="dt_inizio" value="<%.dt_inizio%>" placeholder="gg/mm/aaaa" size="10"/>
al <input type="text" name="dt_fine" value="<%.dt_fine%>" placeholder="gg/mm/aaaa" size="10"/></td></tr>
<tr><td>Paziente</td><td><input type="hidden" name="id_ana" id="id_ana" value="<%.id_ana%>"/><input type="text" id="ds_ana" readonly="1"/>
<input type="button" value="..." onclick="lfLook('ana','id_ana','ds_ana')"/></td></tr>
<tr><td>Attivita'</td><td><input type="hidden" name="id_att" id="id_att" value="<%.id_att%>"/><input type="text" id="ds_att" readonly="1"/>
<input type="button" value="..." onclick="lfLook('att','id_att','ds_att')"/></td></tr>
<tr><td>Unita', risorsa, contratto (codici)</td><td><input type="text" name="id_unt" value="<%.id_unt%>" size="4"/>
<input type="text" name="id_ris" value="<%.id_ris%>" size="4"/> <input type="text" name="id_ctr" value="<%.id_ctr%>" size="4"/></td></tr>
</table>
<p><input type="button" value="Cerca" onclick="fSubmit(frm,'<%_tag%>','search')"/></p>
<input type="hidden" name="id_fas"/><input type="hidden" name="id_erz"/>
<h3><%des%></h3>
<%res_list%>
<script>
var crit={fas:['aperti','vuoti','chiusi','lavorati'],erz:['in corso','da refertare','chiuse']};
function lfCrit(){var c=frm.criterio;c.options.length=0;crit[frm.type.value].forEach(function(t,i){c.options.add(new Option(t,i+1));});}
frm.type.value='<%.type%>'||'fas';lfCrit();frm.criterio.value='<%.criterio%>'||'1';
function lfFas(id){fSet(frm,'id_fas',id);fSubmit(frm,'fas','edit');}
function lfErz(id){fSet(frm,'id_erz',id);fSubmit(frm,'erz','edit');}
function lfAna(id){fSet(frm,'id_ana',id);fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'ana','card');}
</script>
