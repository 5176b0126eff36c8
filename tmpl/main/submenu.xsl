<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/menu">
<h3><xsl:value-of select="@title"/></h3>
<ul><xsl:for-each select="item">
<li><a href="#" title="{@hint}" onclick="fSubmit(frm,'{@tag}','{@prm}')"><xsl:value-of select="."/></a></li>
</xsl:for-each></ul>
</xsl:template>
</xsl:stylesheet>
