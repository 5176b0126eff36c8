<h3><%usr%></h3>
<input type="hidden" name="id_ute" value="<%id_ute%>"/>
<script>var tbPrm='uteauth';</script>
<%!main\tbledit.aspx%>
