<?xml version="1.0" encoding="utf-8"?>
<!--
  The values of a worksheet part: one row element per sheet row and one c element per cell,
  with the cell's reference (r), its column number (col) and its value. Shared strings come from
  the prmDocSharedStrings parameter (xl/sharedStrings.xml).
  getHtml.xslt and getXml.xslt import this file for the named templates at its end.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:s="http://schemas.openxmlformats.org/spreadsheetml/2006/main"
    exclude-result-prefixes="s">
  <xsl:output method="xml" encoding="utf-8"/>

  <xsl:param name="prmDocSharedStrings"/>

  <xsl:variable name="letters" select="'ABCDEFGHIJKLMNOPQRSTUVWXYZ'"/>

  <xsl:template match="/">
    <sheet>
      <xsl:for-each select="s:worksheet/s:sheetData/s:row">
        <row r="{@r}">
          <xsl:for-each select="s:c">
            <c r="{@r}">
              <xsl:attribute name="col">
                <xsl:call-template name="colNumber">
                  <xsl:with-param name="ref" select="@r"/>
                </xsl:call-template>
              </xsl:attribute>
              <xsl:choose>
                <!-- The whole text of a shared string: its t, or the t of each run, without phonetic runs -->
                <xsl:when test="@t = 's'">
                  <xsl:variable name="si" select="$prmDocSharedStrings/s:sst/s:si[number(current()/s:v) + 1]"/>
                  <xsl:for-each select="$si/s:t | $si/s:r/s:t">
                    <xsl:value-of select="."/>
                  </xsl:for-each>
                </xsl:when>
                <xsl:when test="@t = 'inlineStr'">
                  <xsl:for-each select="s:is/s:t | s:is/s:r/s:t">
                    <xsl:value-of select="."/>
                  </xsl:for-each>
                </xsl:when>
                <xsl:otherwise>
                  <xsl:value-of select="s:v"/>
                </xsl:otherwise>
              </xsl:choose>
            </c>
          </xsl:for-each>
        </row>
      </xsl:for-each>
    </sheet>
  </xsl:template>

  <!-- The column number of a cell reference: A1 gives 1, AB7 gives 28 -->
  <xsl:template name="colNumber">
    <xsl:param name="ref"/>
    <xsl:param name="value" select="0"/>
    <xsl:variable name="letter" select="substring($ref, 1, 1)"/>
    <xsl:choose>
      <xsl:when test="$letter != '' and contains($letters, $letter)">
        <xsl:call-template name="colNumber">
          <xsl:with-param name="ref" select="substring($ref, 2)"/>
          <xsl:with-param name="value" select="$value * 26 + string-length(substring-before($letters, $letter)) + 1"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="$value"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!--
    Run with this file's output as the context: applies mode "row" to the table part (an s:table
    element) once for each data row inside its ref, in order, with that row's cells and the
    column number of the table's first column. The header row and any totals row are left out.
  -->
  <xsl:template name="tableRows">
    <xsl:param name="table"/>
    <xsl:variable name="first" select="substring-before($table/@ref, ':')"/>
    <xsl:call-template name="rowRange">
      <xsl:with-param name="table" select="$table"/>
      <xsl:with-param name="firstCol">
        <xsl:call-template name="colNumber">
          <xsl:with-param name="ref" select="$first"/>
        </xsl:call-template>
      </xsl:with-param>
      <xsl:with-param name="from" select="translate($first, $letters, '') + number(not($table/@headerRowCount = 0))"/>
      <xsl:with-param name="to" select="translate(substring-after($table/@ref, ':'), $letters, '') - sum($table/@totalsRowCount)"/>
    </xsl:call-template>
  </xsl:template>

  <!-- Rows from to to, split in halves so that the depth of the recursion stays small -->
  <xsl:template name="rowRange">
    <xsl:param name="table"/>
    <xsl:param name="firstCol"/>
    <xsl:param name="from"/>
    <xsl:param name="to"/>
    <xsl:choose>
      <xsl:when test="$from = $to">
        <xsl:apply-templates select="$table" mode="row">
          <xsl:with-param name="cells" select="/*/row[@r = $from]/c"/>
          <xsl:with-param name="firstCol" select="number($firstCol)"/>
        </xsl:apply-templates>
      </xsl:when>
      <xsl:when test="$from &lt; $to">
        <xsl:variable name="middle" select="floor(($from + $to) div 2)"/>
        <xsl:call-template name="rowRange">
          <xsl:with-param name="table" select="$table"/>
          <xsl:with-param name="firstCol" select="$firstCol"/>
          <xsl:with-param name="from" select="$from"/>
          <xsl:with-param name="to" select="$middle"/>
        </xsl:call-template>
        <xsl:call-template name="rowRange">
          <xsl:with-param name="table" select="$table"/>
          <xsl:with-param name="firstCol" select="$firstCol"/>
          <xsl:with-param name="from" select="$middle + 1"/>
          <xsl:with-param name="to" select="$to"/>
        </xsl:call-template>
      </xsl:when>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
