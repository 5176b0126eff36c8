<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/docs">
<table>
<tr class="reverse"><td>N.ro</td><td>Data</td><td>Documento</td><td>Stato</td></tr>
<xsl:for-each select="doc">
<tr class="p"><td><xsl:value-of select="@id"/></td><td><xsl:value-of select="@dt"/></td>
<td><a href="#" onclick="fSet(frm,'id_doc','{@id}');fSubmit(frm,'doc','show')"><xsl:value-of select="."/></a></td><td><xsl:value-of select="@state"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
