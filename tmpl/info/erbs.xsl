<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/erbs">
<table>
<tr class="reverse"><td>Servizio</td><td>Unita'</td><td>Risorsa</td><td>Contratti (attesa in giorni)</td></tr>
<xsl:for-each select="erb">
<tr class="p"><td><a href="#" onclick="fSet(frm,'id_erb','{@id}');fSubmit(frm,'info','erb')"><xsl:value-of select="att"/></a></td>
<td><xsl:value-of select="unt"/></td><td><xsl:value-of select="ris"/></td>
<td><xsl:for-each select="tpctrs/tpctr"><xsl:value-of select="@tg"/> (<xsl:value-of select="@wt"/>) </xsl:for-each></td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
