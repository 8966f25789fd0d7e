<?xml version="1.0"?>
<!-- The body of an error mail: the fields of the <error> element that ExceptionData.BuildXml writes. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/error">
    <html>
      <body>
        <h3>Application error in <xsl:value-of select="@appname" /></h3>
        <table>
          <xsl:for-each select="*">
            <tr>
              <td><xsl:value-of select="name()" /></td>
              <td><pre><xsl:value-of select="." /></pre></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
