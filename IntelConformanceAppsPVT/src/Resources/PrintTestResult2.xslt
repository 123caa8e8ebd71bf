<?xml version="1.0" encoding="utf-8"?>
<!-- The printable results (BVTPrintedResult.html, and the System Preparation full report): every
     test of the conformance engine's results XML (TestPolicy.Result) in one table, with the
     application data the wizard added. CurPath is the app's working folder. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="CurPath" />

  <xsl:template match="/*">
    <html>
      <head><title>Printed Test Results</title></head>
      <body>
        <h2>Printed Test Results</h2>
        <table border="1" cellpadding="3">
          <tr><td>Brand</td><td><xsl:value-of select="@Brand" /></td></tr>
          <tr><td>Date</td><td><xsl:value-of select="@Date" /></td></tr>
          <tr><td>Tool version</td><td><xsl:value-of select="@PVTversion" /></td></tr>
          <xsl:for-each select="AppData">
            <tr><td><xsl:value-of select="@Name" /></td><td><xsl:value-of select="@Value" /></td></tr>
          </xsl:for-each>
        </table>
        <br />
        <table border="1" cellpadding="3">
          <tr><th>Test</th><th>Result</th><th>Detected</th></tr>
          <xsl:for-each select=".//*[@Name and @TestPass]">
            <tr>
              <td><xsl:value-of select="@Name" /></td>
              <td><xsl:choose><xsl:when test="@TestPass='true'">Pass</xsl:when><xsl:otherwise>Fail</xsl:otherwise></xsl:choose></td>
              <td><xsl:value-of select="@DetectedValue" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
