<input type="hidden" name="id_ioop"/>
<table><%list_table%></table>
<script>function X(id){if(confirm('Eseguire l\'operazione '+id+'?')){fSet(frm,'id_ioop',id);fSubmit(frm,'xio','run');}}</script>
