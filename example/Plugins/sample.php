<?php
// 示例脚本：$vars 中是任务传入的变量，改写后的值写回任务变量
foreach ($vars as $name => $value) {
    if (is_string($value)) $vars[$name] = strtoupper($value);
    elseif (is_int($value)) $vars[$name] = $value + 1;
    elseif (is_array($value)) $vars[$name] = array_reverse($value);
}
