<html>
<head>
<title>IxroVio - <%.page%></title>
<%!main\head.aspx%>
</head>
<body>
<%_appmenubar%>
<h2><%_ds_app%> - <%.page%></h2>
<p class="err"><%_errormsg%></p>
<p class="msg"><%.appmessage%> <%.info%></p>
<form name="frm" id="frm" method="post" enctype="multipart/form-data" action="ixrovio.aspx">
<input type="hidden" name="_tag" value="<%_tag%>"/>
<input type="hidden" name="_prm" value="<%_prm%>"/>
<%!template%>
</form>
<hr/>
<small><%_nickname%> - <%_ds_unt%> - <%_ds_ris%> - <%_ds_pro%> - <%_serverinfo%></small>
</body>
</html>
