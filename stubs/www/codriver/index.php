<!-- Stands in for the web site's help page: a static page served by python3's http.server -->
<html>
<head><title>Codriver help</title></head>
<body>
<h1>Codriver help</h1>
<p>Rec: drive the stage once to record its pace notes; Stop ends the recce and writes the notes.</p>
<p>Start: count-down, then the notes are read ahead of each corner; Stop ends the run.</p>
<p>Next and Previous page through the settings; Plus and Minus change the one shown.</p>
<p>Edit: opens the notes of the current track.</p>
</body>
</html>
