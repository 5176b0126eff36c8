<h3><%.contesto%></h3>
<p><%.elenco%></p>
<script>var tbPrm='<%autoprm%>';</script>
<%!main\tbledit.aspx%>
