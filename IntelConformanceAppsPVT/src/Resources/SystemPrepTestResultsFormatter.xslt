<?xml version="1.0" encoding="utf-8"?>
<!-- The System Preparation Test table (SystemPrepTestResultsTable.html): the terms of the
     "System Preparation Test" group of the conformance engine's results XML. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="CurPath" />

  <xsl:template match="/*">
    <html>
      <head><title>System Preparation Test</title></head>
      <body>
        <table border="1" cellpadding="3">
          <tr><th>Check</th><th>Result</th><th>Detected</th></tr>
          <xsl:for-each select=".//*[local-name()='TestGroups.Results'][@Name='System Preparation Test']//*[@Name and @TestPass]">
            <tr>
              <td><xsl:value-of select="@Name" /></td>
              <td><xsl:choose><xsl:when test="@TestPass='true'">Pass</xsl:when><xsl:otherwise>Fail</xsl:otherwise></xsl:choose></td>
              <td><xsl:value-of select="@DetectedValue" /><xsl:value-of select="@ErrorMessage" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
