<?xml version="1.0" encoding="utf-8"?>
<!--
  An HTML page with the table of prmDocTable (xl/tables/tableN.xml), read from the output of
  extractXlsxData.xslt: a header row of the table's column names, then one row per data row.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:s="http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    exclude-result-prefixes="s">
  <xsl:import href="extractXlsxData.xslt"/>
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:param name="prmEncoding" select="'utf-8'"/>
  <xsl:param name="prmDocTable"/>

  <xsl:variable name="table" select="$prmDocTable/s:table"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset={$prmEncoding}"/>
        <title><xsl:value-of select="$table/@displayName"/></title>
      </head>
      <body>
        <table border="1">
          <tr>
            <xsl:for-each select="$table/s:tableColumns/s:tableColumn">
              <th><xsl:value-of select="@name"/></th>
            </xsl:for-each>
          </tr>
          <xsl:call-template name="tableRows">
            <xsl:with-param name="table" select="$table"/>
          </xsl:call-template>
        </table>
      </body>
    </html>
  </xsl:template>

  <!-- One data row: a cell per table column, in column order -->
  <xsl:template match="s:table" mode="row">
    <xsl:param name="cells"/>
    <xsl:param name="firstCol"/>
    <tr>
      <xsl:for-each select="s:tableColumns/s:tableColumn">
        <xsl:variable name="col" select="$firstCol + position() - 1"/>
        <td><xsl:value-of select="$cells[@col = $col]"/></td>
      </xsl:for-each>
    </tr>
  </xsl:template>
</xsl:stylesheet>
