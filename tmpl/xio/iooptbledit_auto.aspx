<%!cfg\cfgtbledit_auto.aspx%>
