<?xml version="1.0" encoding="utf-8"?>
<!-- The results page shown after the Overall BVT Test (Result.html, BVTResult.html): the
     conformance engine's results XML (TestPolicy.Result) as a table of each test group and the
     terms under it. CurPath is the app's working folder. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />
  <xsl:param name="CurPath" />

  <xsl:template match="/*">
    <html>
      <head><title>Test Results</title></head>
      <body>
        <h2>Test Results</h2>
        <table border="1" cellpadding="3">
          <tr><td>Brand</td><td><xsl:value-of select="@Brand" /></td></tr>
          <tr><td>Year</td><td><xsl:value-of select="@Year" /></td></tr>
          <tr><td>Date</td><td><xsl:value-of select="@Date" /></td></tr>
          <tr><td>Configuration</td><td><xsl:value-of select="@CfgFileName" /></td></tr>
          <tr><td>Result</td><td><xsl:call-template name="PassFail"><xsl:with-param name="pass" select="*[local-name()='TestSpec.Results']/@Pass" /></xsl:call-template></td></tr>
        </table>
        <br />
        <table border="1" cellpadding="3">
          <tr><th>Test</th><th>Result</th><th>Detected</th><th>Required</th></tr>
          <xsl:for-each select="*[local-name()='TestSpec.Results']/*[local-name()='TestGroups.Results']">
            <tr>
              <th align="left"><xsl:value-of select="@Name" /></th>
              <th align="left"><xsl:call-template name="PassFail"><xsl:with-param name="pass" select="@TestPass" /></xsl:call-template></th>
              <th /><th />
            </tr>
            <xsl:for-each select=".//*[@Name and @TestPass and not(@DisplayInReport='false')]">
              <tr>
                <td><xsl:value-of select="@Name" /></td>
                <td><xsl:call-template name="PassFail"><xsl:with-param name="pass" select="@TestPass" /></xsl:call-template></td>
                <td><xsl:value-of select="@DetectedValue" /><xsl:value-of select="@ErrorMessage" /></td>
                <td><xsl:value-of select="@Op" /><xsl:text> </xsl:text><xsl:value-of select="@ReqVal" /></td>
              </tr>
            </xsl:for-each>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>

  <xsl:template name="PassFail">
    <xsl:param name="pass" />
    <xsl:choose>
      <xsl:when test="$pass='true'">Pass</xsl:when>
      <xsl:otherwise>Fail</xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
