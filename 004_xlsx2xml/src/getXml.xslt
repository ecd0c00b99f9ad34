<?xml version="1.0" encoding="utf-8"?>
<!--
  The table of prmDocTable (xl/tables/tableN.xml) as XML, read from the output of
  extractXlsxData.xslt: the root element prmRootName, one prmRowName element per data row, and
  in it one element per table column, named by the last step of the column's xmlColumnPr/@xpath.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:s="http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    exclude-result-prefixes="s">
  <xsl:import href="extractXlsxData.xslt"/>
  <xsl:output method="xml" encoding="utf-8" indent="yes"/>

  <xsl:param name="prmRootName" select="'Root'"/>
  <xsl:param name="prmRowName" select="'Row'"/>
  <xsl:param name="prmDocTable"/>

  <xsl:template match="/">
    <xsl:element name="{$prmRootName}">
      <xsl:call-template name="tableRows">
        <xsl:with-param name="table" select="$prmDocTable/s:table"/>
      </xsl:call-template>
    </xsl:element>
  </xsl:template>

  <!-- One data row: an element per table column, in column order -->
  <xsl:template match="s:table" mode="row">
    <xsl:param name="cells"/>
    <xsl:param name="firstCol"/>
    <xsl:element name="{$prmRowName}">
      <xsl:for-each select="s:tableColumns/s:tableColumn">
        <xsl:variable name="col" select="$firstCol + position() - 1"/>
        <xsl:variable name="name">
          <xsl:call-template name="lastStep">
            <xsl:with-param name="path" select="s:xmlColumnPr/@xpath"/>
          </xsl:call-template>
        </xsl:variable>
        <xsl:element name="{$name}">
          <xsl:value-of select="$cells[@col = $col]"/>
        </xsl:element>
      </xsl:for-each>
    </xsl:element>
  </xsl:template>

  <!-- What follows the last '/' of a path -->
  <xsl:template name="lastStep">
    <xsl:param name="path"/>
    <xsl:choose>
      <xsl:when test="contains($path, '/')">
        <xsl:call-template name="lastStep">
          <xsl:with-param name="path" select="substring-after($path, '/')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="$path"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
