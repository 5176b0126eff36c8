<input type="hidden" name="id_ute"/><input type="hidden" name="id_ana"/>
<table><%ute_table%></table>
<script>
function lfAuth(id){fSet(frm,'id_ute',id);fSubmit(frm,'cfg','uteauth');}
function lfAna(id){fSet(frm,'id_ana',id);fSubmit(frm,'ana','edit');}
</script>
