<%?submenu?main\submenu.xsl%>
