<!-- head_begin -->
<html>
<head>
<title>IxroVio - <%_ds_op%></title>
<%!main\head.aspx%>
<script>
function lfOk(el){var id=el.id.substring(1),ds=(el.cells?el.cells[0]:el).textContent,d=window.opener.document,f;
if(f=d.getElementById('<%.fid%>')) f.value=id;
if(f=d.getElementById('<%.fds%>')) f.value=ds;
window.close();}
</script>
</head>
<body>
<h3><%_ds_op%></h3>
<form name="frm" id="frm" method="post" action="ixrovio.aspx">
<input type="hidden" name="_tag" value="look"/><input type="hidden" name="_prm" value="<%_prm%>"/>
<input type="hidden" name="fid" value="<%.fid%>"/><input type="hidden" name="fds" value="<%.fds%>"/>
<!-- head_end -->
<!-- mask_begin -->
<p>Cerca <input type="text" name="look_mask" value="<%.look_mask%>"/> <input type="submit" value="Cerca"/></p>
<!-- mask_end -->
<!-- foot_begin -->
</form>
</body>
</html>
<!-- foot_end -->
