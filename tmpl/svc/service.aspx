<input type="hidden" name="id_ana"/><input type="hidden" name="id_regstato"/>
<%?xml_service?svc\service.xsl%>
<script>
function V(ana,reg){fSet(frm,'id_ana',ana);fSet(frm,'id_regstato',reg);fSubmit(frm,'svc','status');}
function A(ana,prm){fSet(frm,'id_ana',ana);fSubmit(frm,prm=='card'?'ana':'svc',prm);}
</script>
