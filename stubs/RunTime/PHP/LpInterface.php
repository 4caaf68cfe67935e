<?php
// Stand-in for the host's PHP bridge, which can't be had here.
// Called as: php -c php.ini LpInterface.php <script path, URL-encoded> <variables' JSON, URL-encoded, or a temp file holding it>
// The script gets the variables as the associative array $vars; what it leaves there is printed back as one JSON object.
$data = $argv[2];
if (is_file($data)) {
    // File.WriteAllText with Encoding.UTF8 puts a byte-order mark before the text
    $data = preg_replace('/^\xEF\xBB\xBF/', '', file_get_contents($data));
}
$vars = json_decode(urldecode($data), true);
include str_replace('\\', '/', urldecode($argv[1]));
echo json_encode((object)$vars, JSON_UNESCAPED_UNICODE);
