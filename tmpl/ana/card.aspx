<input type="hidden" name="id_ana" value="<%id_ana%>"/>
<input type="hidden" name="id_fas"/><input type="hidden" name="id_erz"/>
<p>Livello <select name="level"><option value="3">unita'</option><option value="2">dominio</option><option value="1">globale</option></select>
dal <input type="text" name="dt_inizio" value="<%.dt_inizio%>" placeholder="gg/mm/aaaa" size="10"/>
al <input type="text" name="dt_fine" value="<%.dt_fine%>" placeholder="gg/mm/aaaa" size="10"/>
<input type="button" value="Aggiorna" onclick="fSubmit(frm,'ana','card')"/></p>
<%?xml_card?ana\card.xsl%>
<p><input type="button" value="Nuovo fascicolo" onclick="fSubmit(frm,'fas','edit')"/>
<input type="button" value="Nuova erogazione" onclick="fSubmit(frm,'erz','edit')"/>
<input type="button" value="Contatti" onclick="fSubmit(frm,'per','history')"/>
<input type="button" value="Elenchi" onclick="fSubmit(frm,'per','search')"/>
<input type="button" value="Dati anagrafici" onclick="fSubmit(frm,'ana','edit')"/></p>
<script>frm.level.value='<%.level%>'||'3';</script>
