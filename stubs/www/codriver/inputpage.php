<!-- Stands in for the web site's best-time upload: the request and its query show in the server's log -->
ok
