<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/erb">
<h3><xsl:value-of select="att"/></h3>
<p><xsl:value-of select="unt"/> - <xsl:value-of select="ris"/></p>
<table>
<tr class="reverse"><td>Condizione</td><td>Prezzo / quota</td></tr>
<xsl:for-each select="ctrs/ctr"><tr class="p"><td><xsl:value-of select="."/></td><td><xsl:value-of select="@prz"/></td></tr></xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
