<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/tbledit">
<table>
<xsl:for-each select="field">
<tr><td><xsl:value-of select="@label"/><xsl:if test="@mandatory='S'"> *</xsl:if></td><td>
<xsl:choose>
<xsl:when test="@type='select'"><select id="tbe_{@id}" data-set="{@set}" data-post="{@post}"><xsl:copy-of select="option"/><xsl:text> </xsl:text></select></xsl:when>
<xsl:otherwise><input type="text" id="tbe_{@id}" data-set="{@set}" data-post="{@post}" title="{@type}"><xsl:if test="@length"><xsl:attribute name="maxlength"><xsl:value-of select="@length"/></xsl:attribute></xsl:if></input></xsl:otherwise>
</xsl:choose>
<xsl:for-each select="look"><input type="text" id="tbe_{@id}" data-set="{@set}" data-post="{@post}" readonly="1"/><input type="button" value="..." onclick="lfLook('{@tag}','tbe_{../@id}','tbe_{@id}')"/></xsl:for-each>
</td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
