<input type="hidden" name="id_fas" value="<%.id_fas%>"/><input type="hidden" name="id_ana" value="<%id_ana%>"/>
<input type="hidden" name="cmd_delete"/><input type="hidden" name="id_doc"/>
<table>
<tr><td>Paziente</td><td><%ds_ana%></td></tr>
<tr><td>Unita'</td><td><%ds_unt%></td></tr>
<tr><td>Fascicolo</td><td><input type="text" name="ds_fas" value="<%ds_fas%>" size="50"/></td></tr>
<tr><td>Inizio</td><td><input type="text" name="dt_inizio" value="<%.dt_inizio%>" placeholder="gg/mm/aaaa" size="10"/></td></tr>
<tr><td>Fine</td><td><input type="text" name="dt_fine" value="<%.dt_fine%>" placeholder="gg/mm/aaaa" size="10"/></td></tr>
<tr><td>Note</td><td><textarea name="nota" rows="3" cols="50"><%nota%></textarea></td></tr>
<tr><td>Registrazione</td><td><%.dt_reg%> <%ds_ute%></td></tr>
</table>
<p><input type="button" value="Salva" onclick="fSubmit(frm,'fas','save')"/>
<input type="button" id="elimina" value="Elimina" style="display:none" onclick="if(confirm('Eliminare il fascicolo?')){fSet(frm,'cmd_delete','1');fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'fas','save');}"/>
<input type="button" value="Cartella" onclick="fSet(frm,'dt_inizio','');fSet(frm,'dt_fine','');fSubmit(frm,'ana','card')"/></p>
<script>if(frm.id_fas.value) document.getElementById('elimina').style.display='';</script>
<h4>Documenti</h4>
<%?xml_docs?main\docs.xsl%>
<p>Nuovo documento: <input type="hidden" name="id_tpdoc" id="id_tpdoc"/><input type="text" id="ds_tpdoc" readonly="1"/>
<input type="button" value="..." onclick="lfLook('dcbf','id_tpdoc','ds_tpdoc')"/>
<input type="button" value="Scrivi" onclick="fSubmit(frm,'doc','edit_new')"/></p>
