<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/tbldata">
<xsl:for-each select="r">
<tr class="p" data-k="{@k}" onclick="tbSel(this)" style="cursor:pointer">
<xsl:for-each select="f"><td title="{@title}"><xsl:if test="@id"><xsl:attribute name="data-id"><xsl:value-of select="@id"/></xsl:attribute></xsl:if><xsl:value-of select="."/></td></xsl:for-each>
</tr>
</xsl:for-each>
</xsl:template>
</xsl:stylesheet>
