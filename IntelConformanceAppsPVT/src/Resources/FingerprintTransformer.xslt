<?xml version="1.0" encoding="utf-8"?>
<!-- A system fingerprint (SystemFingerprint, *.fp.xml) as a table of its items. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="CurPath" />

  <xsl:template match="/SystemFingerprint">
    <html>
      <head><title>System Information</title></head>
      <body>
        <h2>System Information</h2>
        <table border="1" cellpadding="3">
          <tr><td>Taken for</td><td><xsl:value-of select="@Name" /></td></tr>
          <tr><td>Date</td><td><xsl:value-of select="@CreationDate" /></td></tr>
          <tr><td>Tool</td><td><xsl:value-of select="@AppName" /><xsl:text> </xsl:text><xsl:value-of select="@AppVersion" /></td></tr>
        </table>
        <br />
        <table border="1" cellpadding="3">
          <tr><th>Category</th><th>Item</th><th>Value</th></tr>
          <xsl:for-each select="Item">
            <tr>
              <td><xsl:value-of select="@Category" /></td>
              <td><xsl:value-of select="@Name" /></td>
              <td><xsl:value-of select="@Value" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
