<input type="hidden" name="id_erz" value="<%.id_erz%>"/><input type="hidden" name="id_ana" value="<%id_ana%>"/>
<input type="hidden" name="id_ctt" value="<%.id_ctt%>"/><input type="hidden" name="cmd_delete"/><input type="hidden" name="id_doc"/>
<table>
<tr><td>Paziente</td><td><%ds_ana%></td></tr>
<tr><td>Unita'</td><td><%ds_unt%></td></tr>
<tr><td>Risorsa</td><td><select name="id_ris"><%ris_option_list%></select></td></tr>
<tr><td>Contratto</td><td><select name="id_ctr"><%ctr_option_list%></select></td></tr>
<tr><td>Attivita'</td><td><input type="hidden" name="id_att" id="id_att" value="<%.id_att%>"/><input type="text" id="ds_att" value="<%.ds_att%>" readonly="1" size="40"/>
<input type="button" value="erogabili" onclick="lfLook('atterb','id_att','ds_att')"/> <input type="button" value="tutte" onclick="lfLook('att','id_att','ds_att')"/></td></tr>
<tr><td>Richiesta</td><td><input type="text" name="dt_richiesta" value="<%.dt_richiesta%>" placeholder="gg/mm/aaaa" size="10"/></td></tr>
<tr><td>Proposta</td><td><input type="text" name="dt_proposta" value="<%.dt_proposta%>" placeholder="gg/mm/aaaa" size="10"/></td></tr>
<tr><td>Inizio</td><td><input type="text" name="dt_inizio" value="<%.dt_inizio%>" placeholder="gg/mm/aaaa" size="10"/> <input type="text" name="tm_inizio" value="<%.tm_inizio%>" placeholder="hh:mm" size="5"/></td></tr>
<tr><td>Fine</td><td><input type="text" name="dt_fine" value="<%.dt_fine%>" placeholder="gg/mm/aaaa" size="10"/> <input type="text" name="tm_fine" value="<%.tm_fine%>" placeholder="hh:mm" size="5"/></td></tr>
<tr><td>Note</td><td><textarea name="nota" rows="3" cols="50"><%nota%></textarea></td></tr>
<tr><td>Registrazione</td><td><%.dt_reg%> <%ds_ute%></td></tr>
</table>
<p><input type="button" value="Salva" onclick="fSubmit(frm,'erz','save')"/>
<input type="button" id="elimina" value="Elimina" style="display:none" onclick="if(confirm('Eliminare l\'erogazione?')){fSet(frm,'cmd_delete','1');fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'erz','save');}"/>
<input type="button" value="Cartella" onclick="fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'ana','card')"/></p>
<script>if(frm.id_erz.value) document.getElementById('elimina').style.display='';</script>
<h4>Documenti</h4>
<%?xml_docs?main\docs.xsl%>
<p>Nuovo documento: <input type="hidden" name="id_tpdoc" id="id_tpdoc"/><input type="text" id="ds_tpdoc" readonly="1"/>
<input type="button" value="..." onclick="lfLook('dcbe','id_tpdoc','ds_tpdoc','&amp;id_att='+frm.id_att.value)"/>
<input type="button" value="Scrivi" onclick="fSubmit(frm,'doc','edit_new')"/></p>
<p>Collega il documento n.ro <input type="text" id="link_doc" size="5"/>
<input type="button" value="Collega" onclick="fSet(frm,'id_doc',document.getElementById('link_doc').value);fSubmit(frm,'doc','link')"/></p>
