<?xml version="1.0" encoding="utf-8"?>
<!--
  The xsd:schema of the Schema that the XML map prmMapID of prmXmlMapsDoc (xl/xmlMaps.xml) names,
  copied whole, with an id attribute holding the map's root element. Nothing when no map has
  that ID.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:s="http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    xmlns:xsd="http://www.w3.org/2001/XMLSchema"
    exclude-result-prefixes="s">
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:param name="prmMapID"/>
  <xsl:param name="prmXmlMapsDoc"/>

  <xsl:template match="/">
    <xsl:variable name="map" select="$prmXmlMapsDoc/s:MapInfo/s:Map[@ID = $prmMapID]"/>
    <xsl:for-each select="$prmXmlMapsDoc/s:MapInfo/s:Schema[@ID = $map/@SchemaID]/xsd:schema">
      <xsl:copy>
        <xsl:copy-of select="@*"/>
        <xsl:attribute name="id">
          <xsl:value-of select="$map/@RootElement"/>
        </xsl:attribute>
        <xsl:copy-of select="node()"/>
      </xsl:copy>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
