<?php
// Stand-in for the manager's public/index.php (a separate web program): answers with the request's method and path.
echo $_SERVER['REQUEST_METHOD'], ' ', parse_url($_SERVER['REQUEST_URI'], PHP_URL_PATH), "\n";
