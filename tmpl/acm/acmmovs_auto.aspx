<p>Rapporto <%elenco%></p>
<p>Dal <input type="text" name="dtip" value="<%.dtip%>" placeholder="gg/mm/aaaa" size="10"/> al <input type="text" name="dtfp" value="<%.dtfp%>" placeholder="gg/mm/aaaa" size="10"/>
Conto <input type="text" name="qbe_conto" value="<%.qbe_conto%>" size="10"/> <label><input type="checkbox" name="saldo" value="S"/> saldo totale</label>
<input type="button" value="Cerca" onclick="fSubmit(frm,'acm','movs')"/></p>
<p>Carica movimenti da file CSV <input type="file" name="csv"/> <input type="button" value="Carica" onclick="fSubmit(frm,'acm','load')"/></p>
<h3><%.contesto%></h3>
<p>Saldo parziale <%.saldo_parziale%> - Saldo totale <%.saldo_totale%></p>
<script>var tbPrm='movs';</script>
<%!main\tbledit.aspx%>
