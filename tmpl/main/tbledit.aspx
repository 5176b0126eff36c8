<table border="1" cellspacing="0">
<%header_tbldata%>
<%?xml_tbldata?main\tbldata.xsl%>
</table>
<h4>Riga selezionata: <span id="tbk">nuova</span></h4>
<%?xml_tbledit?main\tbledit.xsl%>
<input type="hidden" name="xml"/>
<p><input type="button" value="Inserisci" onclick="tbPost('insert')"/>
<input type="button" value="Aggiorna" onclick="tbPost('update')"/>
<input type="button" value="Elimina" onclick="tbPost('delete')"/></p>
<script>
var tbK='';
function tbFields(){return document.querySelectorAll('[id^=tbe_]');}
function tbEsc(s){return String(s).replace(/&/g,'&amp;').replace(/</g,'&lt;').replace(/>/g,'&gt;').replace(/'/g,'&apos;');}
function tbSel(tr){tbK=tr.getAttribute('data-k');document.getElementById('tbk').textContent=tbK;
  tbFields().forEach(function(e){var c=tr.cells[e.getAttribute('data-set')];if(!c)return;
    e.value=(e.tagName=='SELECT'&&c.hasAttribute('data-id'))?c.getAttribute('data-id'):c.textContent;});}
function tbPost(op){var x='';
  if(op!='insert'&&tbK==''){alert('Selezionare una riga');return;}
  if(op=='delete'&&!confirm('Eliminare la riga selezionata?'))return;
  tbFields().forEach(function(e){if(e.getAttribute('data-post')=='S')x+="<f n='"+e.id.substring(4)+"'>"+tbEsc(e.value)+"</f>";});
  frm.xml.value="<edit op='"+op+"'><r k='"+(op=='insert'?'':tbEsc(tbK))+"'>"+x+"</r></edit>";
  fSubmit(frm,frm._tag.value,tbPrm);}
</script>
