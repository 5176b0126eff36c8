<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
<xsl:template match="/card">
<h3><xsl:value-of select="ana"/></h3>
<h4>Fascicoli</h4>
<table>
<tr class="reverse"><td>Fascicolo</td><td>Inizio</td><td>Fine</td><td>Unita'</td><td>Stato</td></tr>
<xsl:for-each select="fas">
<tr class="p"><td><a href="#" onclick="fSet(frm,'id_fas','{@id}');fSubmit(frm,'fas','edit')"><xsl:value-of select="des"/></a></td>
<td><xsl:value-of select="@dt_start"/></td><td><xsl:value-of select="@dt_stop"/></td><td><xsl:value-of select="unt"/></td><td><xsl:value-of select="@state"/></td></tr>
</xsl:for-each>
</table>
<h4>Erogazioni</h4>
<table>
<tr class="reverse"><td>N.ro</td><td>Attivita'</td><td>Inizio</td><td>Fine</td><td>Unita'</td><td>Risorsa</td><td>Contratto</td><td>Stato</td></tr>
<xsl:for-each select="erz">
<tr class="p"><td><xsl:value-of select="@id"/></td><td><a href="#" onclick="fSet(frm,'id_erz','{@id}');fSubmit(frm,'erz','edit')"><xsl:value-of select="att"/></a></td>
<td><xsl:value-of select="@dt_start"/></td><td><xsl:value-of select="@dt_stop"/></td><td><xsl:value-of select="unt"/></td>
<td><xsl:value-of select="ris"/></td><td><xsl:value-of select="ctr"/></td><td><xsl:value-of select="@state"/></td></tr>
</xsl:for-each>
</table>
</xsl:template>
</xsl:stylesheet>
