<input type="hidden" name="id_ana" value="<%.id_ana%>"/>
<table>
<tr><td>Codice fiscale</td><td><input type="text" name="codicefiscale" value="<%.codicefiscale%>" maxlength="16"/></td></tr>
<tr><td>Cognome</td><td><input type="text" name="cognome" value="<%.cognome%>"/></td></tr>
<tr><td>Nome</td><td><input type="text" name="nome" value="<%.nome%>"/></td></tr>
<tr><td>Sesso</td><td><input type="text" name="sesso" value="<%.sesso%>" maxlength="1" size="1"/></td></tr>
<tr><td>Data di nascita</td><td><input type="text" name="dt_nascita" value="<%.dt_nascita%>" placeholder="gg/mm/aaaa" maxlength="10"/></td></tr>
<tr><td>Comune di nascita</td><td><input type="hidden" name="id_comnas" id="id_comnas" value="<%.id_comnas%>"/><input type="text" id="ds_comnas" value="<%.ds_comnas%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('comnas','id_comnas','ds_comnas')"/> <%.cf_comnas%></td></tr>
<tr><td>Residenza</td><td><input type="text" name="indirizzores" value="<%.indirizzores%>"/>
CAP <input type="text" name="id_capres" value="<%.id_capres%>" size="4"/> <%.ds_capres%>
<input type="hidden" name="id_comres" id="id_comres" value="<%.id_comres%>"/><input type="text" id="ds_comres" value="<%.ds_comres%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('comres','id_comres','ds_comres')"/></td></tr>
<tr><td>Domicilio</td><td><input type="text" name="indirizzodom" value="<%.indirizzodom%>"/>
CAP <input type="text" name="id_capdom" value="<%.id_capdom%>" size="4"/> <%.ds_capdom%>
<input type="hidden" name="id_comdom" id="id_comdom" value="<%.id_comdom%>"/><input type="text" id="ds_comdom" value="<%.ds_comdom%>" readonly="1"/>
<input type="button" value="..." onclick="lfLook('comdom','id_comdom','ds_comdom')"/></td></tr>
<tr><td>eMail</td><td><input type="text" name="email" value="<%.email%>"/></td></tr>
<tr><td>Telefono</td><td><input type="text" name="telefono" value="<%.telefono%>"/></td></tr>
</table>
<p><input type="button" value="Salva" onclick="fSubmit(frm,'ana','save')"/>
<input type="button" id="importa" value="Importa nel dominio" style="display:none" onclick="fSubmit(frm,'ana','import')"/>
<input type="button" id="cartella" value="Cartella" style="display:none" onclick="fSubmit(frm,'ana','card')"/></p>
<script>
if('<%.importa%>'=='S') document.getElementById('importa').style.display='';
else if(frm.id_ana.value) document.getElementById('cartella').style.display='';
</script>
