<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:msxsl="urn:schemas-microsoft-com:xslt"
    xmlns:user="urn:user-scripts"
    xmlns:doc="urn:doc-title"
    exclude-result-prefixes="msxsl user doc">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <!-- The page title, read through document('') from this stylesheet itself -->
  <doc:title>Records</doc:title>

  <!-- Embedded C# script, enabled by XsltSettings -->
  <msxsl:script language="C#" implements-prefix="user">
    <![CDATA[
    public string ToUpper(string text)
    {
        return text.ToUpper();
    }
    ]]>
  </msxsl:script>

  <xsl:template match="/records">
    <xsl:variable name="title" select="document('')/xsl:stylesheet/doc:title"/>
    <html>
      <head><title><xsl:value-of select="$title"/></title></head>
      <body>
        <h1><xsl:value-of select="$title"/></h1>
        <table border="1">
          <tr><th>Id</th><th>Name</th><th>City</th></tr>
          <xsl:for-each select="record">
            <tr>
              <td><xsl:value-of select="@id"/></td>
              <td><xsl:value-of select="user:ToUpper(string(name))"/></td>
              <td><xsl:value-of select="city"/></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
