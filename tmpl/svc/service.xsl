<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/service">
<h3><xsl:value-of select="name"/></h3>
<h4>Paziente corrente</h4>
<xsl:apply-templates select="current_patient"/>
<h4>Pazienti in carico</h4>
<table>
<tr class="reverse"><td>Paziente</td><td>Nascita</td><td>Stato</td><td>Azioni</td></tr>
<xsl:for-each select="service_patients/service_patient">
<tr class="p"><td><a href="#" title="contatti" onclick="A({name/@id},'history')"><xsl:value-of select="name"/></a></td>
<td><xsl:value-of select="name/@dtn"/></td><td><xsl:value-of select="state"/></td>
<td><xsl:apply-templates select="verbs"/> <input type="button" value="Cartella" onclick="A({name/@id},'card')"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
<xsl:template match="current_patient">
<p><xsl:value-of select="name"/> (<xsl:value-of select="name/@sex"/>, <xsl:value-of select="name/@dtn"/>)
<xsl:apply-templates select="verbs"/></p>
</xsl:template>
<xsl:template match="verbs">
<xsl:for-each select="verb"><input type="button" value="{.}" onclick="V({../../name/@id},{@id})"/></xsl:for-each>
</xsl:template>
</xsl:stylesheet>
