// QuaraNix Discord theme script (served by the QuaraNix site stand-in): marks the page as themed.
document.documentElement.dataset.quaranix = "1";
