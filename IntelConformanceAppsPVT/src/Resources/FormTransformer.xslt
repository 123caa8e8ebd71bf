<?xml version="1.0" encoding="utf-8"?>
<!-- A form's answers as a table: the Form named by FormName in the forms database (BvtFormDb) or
     in a form export package (FormExportPackage, whose ExportInfo is shown above it). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="CurPath" />
  <xsl:param name="FormName" />

  <xsl:template match="/*">
    <html>
      <head><title><xsl:value-of select="$FormName" /></title></head>
      <body>
        <h2><xsl:value-of select="$FormName" /></h2>
        <xsl:if test="ExportInfo">
          <table border="1" cellpadding="3">
            <xsl:for-each select="ExportInfo/*[not(*)]">
              <tr><td><xsl:value-of select="local-name()" /></td><td><xsl:value-of select="." /></td></tr>
            </xsl:for-each>
          </table>
          <br />
        </xsl:if>
        <table border="1" cellpadding="3">
          <tr><th>Field</th><th>Value</th></tr>
          <xsl:for-each select="Form[@Name=$FormName]/Field">
            <tr>
              <td><xsl:value-of select="@Name" /></td>
              <td><xsl:value-of select="@Value" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
